/// <summary>
/// Holds only ItemType: no item, blue nitro or yellow nitro.
/// </summary>
public class Item
{
    public enum ItemType
    {
        None,
        NitroBlue,
        NitroYellow
    }
}
