/*
 * A linear congruential generator. init stores the seed, multiplier, increment (forced odd) and
 * modulus. Each rand computes (seed*m + k) mod p and keeps it as the next seed.
 */
using UnityEngine;

public class RandomDewdney
{// 랜덤하기는 한테,,, 내 마음~ 내 맘대로~
    int m_start;
    uint m_m;
    uint m_k;
    uint m_p;

    public void init(int nStart, uint nM, uint nK, uint nP = 1000000)
    {
        m_start = nStart;

        m_m = nM;

        m_k = nK;
        if (nK % 2 == 0)
        {
            ++m_k;
        }

        m_p = nP;
    }

    public int rand()
    {
        m_start = (int)(((m_start * m_m + m_k) % m_p + m_p) % m_p);
        return m_start;
    }
}
