/// <summary>
/// Serializable holder for a response with a single valid field, read as text.
/// </summary>
[System.Serializable]
public class TrackResults
{
    public string valid;
}
