/*
 * What the document database keeps beside a document's body: its id, owner, timestamp and last
 * update time.
 */
namespace Oblatix.CyveTor.Shared.DocumentDb;

public record DocumentMetadata(string Id, string? Owner, string? Timestamp, DateTime? UpdatedUtcTime);
