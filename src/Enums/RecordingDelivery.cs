namespace CYVITIX.Integration.Core.Enums;

/// <summary>How a recording reaches the CRM.</summary>
public enum RecordingDelivery
{
    /// <summary>
    /// None is 0 and is the default.
    /// </summary>
    None = 0,
    UrlField = 1,
    FileUpload = 2,
    NoteBody = 3,
    TranscriptOnly = 4
}
