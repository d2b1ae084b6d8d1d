/// <summary>
/// Search modes: all items, by item type, or by item theme.
/// </summary>
public enum SearchCriteria
{
  allItems,
  itemType,
  itemTheme
}
