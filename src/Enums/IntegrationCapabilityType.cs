/*
 * Capabilities an integration may offer; eleven of the sixteen match an IIntegrationAdapter method
 * by name, such as SyncCall and SyncCallAsync.
 */
namespace CYVITIX.Integration.Core.Enums;

public enum IntegrationCapabilityType
{
    SyncCall = 0,
    SyncContact = 1,
    SyncCompany = 2,
    SyncOpportunity = 3,
    SyncSms = 4,
    SyncRecording = 5,
    SyncTranscript = 6,
    SyncAiSummary = 7,
    SyncNotes = 8,
    SyncTags = 9,
    SendMessage = 10,
    ReceiveWebhook = 11,
    UploadFile = 12,
    DeleteActivity = 13,
    TestConnection = 14,
    SyncBookmark = 15,
}
