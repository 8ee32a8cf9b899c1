/*
 * How objects of one type are stored as documents: the document type name, the id, the owner and
 * the timestamp computed from the object on each write (the timestamp from the object's current
 * one), the update time read from the object, the properties left out of the JSON body, and the
 * callback that puts the stored metadata back onto an object read from the store.
 * DocumentConfiguration.Create<T>() starts one; the setters return the same configuration.
 */
using System.Globalization;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Shared.DocumentDb;

public static class DocumentConfiguration
{
    public static DocumentConfiguration<T> Create<T>() => new();
}

public class DocumentConfiguration<T>
{
    private readonly List<string> _notSerialized = [];
    private Func<T, string?> _getOwner = _ => null;
    private Func<T, string?> _getTimestamp = _ => null;
    private Func<string?, string?> _nextTimestamp = _ => null;
    private Func<T, DateTime?> _getUpdatedUtcTime = _ => null;
    private Func<T, DocumentMetadata, T> _updateMetadata = (d, _) => d;
    private Func<T, string> _getId = _ => "";

    public string DocumentType { get; private set; } = typeof(T).Name;

    public DocumentConfiguration<T> SetDocumentType(string documentType)
    {
        DocumentType = documentType;
        return this;
    }

    public DocumentConfiguration<T> SetId<TId>(Func<T, TId> getId)
    {
        _getId = d => Convert.ToString(getId(d), CultureInfo.InvariantCulture) ?? "";
        return this;
    }

    public DocumentConfiguration<T> SetComputedOwner(Func<T, string?> getOwner)
    {
        _getOwner = getOwner;
        return this;
    }

    /// <summary>
    /// getTimestamp reads the object's current timestamp; next makes the one stored on a write.
    /// </summary>
    public DocumentConfiguration<T> SetComputedTimestamp(Func<T, string?> getTimestamp, Func<string?, string> next)
    {
        _getTimestamp = getTimestamp;
        _nextTimestamp = next;
        return this;
    }

    public DocumentConfiguration<T> SetUpdatedUtcTime(Func<T, DateTime?> getUpdatedUtcTime)
    {
        _getUpdatedUtcTime = getUpdatedUtcTime;
        return this;
    }

    public DocumentConfiguration<T> DoNotSerialize<TProperty>(Expression<Func<T, TProperty>> property)
    {
        _notSerialized.Add(((MemberExpression)property.Body).Member.Name);
        return this;
    }

    public DocumentConfiguration<T> SetUpdateDocumentMetadata(Func<T, DocumentMetadata, T> updateMetadata)
    {
        _updateMetadata = updateMetadata;
        return this;
    }

    public string GetId(T document) => _getId(document);

    /// <summary>
    /// The metadata that a write of the document stores, under the given id.
    /// </summary>
    public DocumentMetadata CreateMetadataForWrite(T document, string id)
        => new(id, _getOwner(document), _nextTimestamp(_getTimestamp(document)), _getUpdatedUtcTime(document));

    public string Serialize(T document)
    {
        var json = JObject.FromObject(document!);
        foreach (var name in _notSerialized)
        {
            json.Remove(name);
        }

        return json.ToString(Newtonsoft.Json.Formatting.None);
    }

    public T Deserialize(string json, DocumentMetadata metadata)
        => _updateMetadata(JObject.Parse(json).ToObject<T>()!, metadata);
}
