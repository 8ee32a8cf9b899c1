/*
 * One stored document of the document database: its type and id (together the key), its owner,
 * its timestamp (changed on every write), when it was last updated, and its body as JSON.
 */
namespace Oblatix.CyveTor.Shared.Entities;

public class Document
{
    public string DocumentType { get; set; } = "";
    public string Id { get; set; } = "";
    public string? Owner { get; set; }
    public string? Timestamp { get; set; }
    public DateTime? UpdatedUtcTime { get; set; }
    public string Json { get; set; } = "";
}
