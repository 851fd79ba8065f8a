using System.Collections.Generic;

public struct _TargetParam
{
    // 스킬별 타겟 얻어오기 파라메터
    public string id;                   // 스킬 id
    /// <summary>
    /// One entry per search pass; nCount and fRx are read alongside it.
    /// </summary>
    public string[] type;               // Player, Ground, PlayerObject, GroundObject
    public int[] nCount;
    public bool isFly;                  // 비행 가능여부
    public bool isGround;               // 지상 가능여부
    public bool isMove;
    public bool isKeepTarget;           // 유지하고있는 타겟 조작 여부
    public bool mySide;                 // 아군여부
    public float[] fRx;                 // 거리구간
    public string key;                  // 페이즈 판단키
    public Dictionary<string, string[]> param;                // 예비 검색키 스킬별 검색조건이 있으면 설정
    public List<Agent> curTarget;       // 현재 타겟
    public List<UnityEngine.Vector3> curPos;       // 현재 위치

    /// <summary>
    /// Clears only the per-use target and position lists; the search settings are left unchanged.
    /// </summary>
    public void init()
    {
        curTarget = null;
        curPos = null;
    }
}
