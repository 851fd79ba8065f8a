using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A node of a reward tree: an item (type "Money", "Cash", "Food", "HonPiece", "Material",
/// "InGame", ...) with an amount from count to max, or a "Group" whose entries are drawn at random,
/// count times (once when count is 0). The root's own entries are all given.
/// </summary>
public class _SubReward
{
    public int id;
    public string type;
    public int count;
    public int max;
    public List<_SubReward> subItem;

    /// <summary>
    /// Rolls the rewards: every entry of this node, each group drawn to its items.
    /// </summary>
    public List<ItemUserData> get_reward()
    {
        List<ItemUserData> list = new List<ItemUserData>();
        if (null != subItem)
        {
            for (int i = 0; i < subItem.Count; ++i)
            {
                subItem[i].roll(list);
            }
        }
        return list;
    }

    void roll(List<ItemUserData> _list)
    {
        if (type == "Group")
        {
            if (null == subItem || subItem.Count == 0)
                return;

            int draws = Mathf.Max(1, count);
            for (int i = 0; i < draws; ++i)
            {
                subItem[Random.Range(0, subItem.Count)].roll(_list);
            }
            return;
        }

        int amount = count;
        if (max > count)
            amount = Random.Range(count, max + 1);

        _list.Add(new ItemUserData(id, type, amount, 0));
    }

    /// <summary>
    /// Adds the display entry of one item entry (not a group) to the list.
    /// </summary>
    public void set_reward(ref List<ItemUserData> _list, _SubReward _sub)
    {
        if (null == _list)
            _list = new List<ItemUserData>();

        _list.Add(new ItemUserData(_sub.id, _sub.type, _sub.count, 0));
    }
}
