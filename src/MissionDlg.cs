public class MissionDlg
{
    // The names are part of the saved mission keys.
    public enum ContentType
    {
        Task,
        Achievement
    }
}
