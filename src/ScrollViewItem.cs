using UnityEngine;

/// <summary>
/// One row of a DynamicScrollView. The list owner fills in which table row it shows and the count
/// it displays; row buttons pass the row itself to their handlers.
/// </summary>
public class ScrollViewItem : MonoBehaviour
{
	[HideInInspector] public int m_index = 0;
	[HideInInspector] public int m_count = 0;
}
