/// <summary>
/// Marks popup dialogs; show and hide are BaseUI's, unchanged.
/// </summary>
public class BasePopupUI : BaseUI
{
}
