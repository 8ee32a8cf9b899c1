/*
 * Holds file and content metadata for one inline or regular e-mail attachment.
 */
using System.IO;

namespace Oblatix.CyveTor.Server.Mailing;

public class Attachment
{
    string? _name;

    public string? ContentId { get; set; }
    public string? ContentType { get; set; }
    public string? FileName { get; set; }

    public string? Name
    {
        // Unless set explicitly, the name is FileName's last path segment.
        get { return _name ?? Path.GetFileName(FileName); }
        set { _name = value; }
    }

    public bool IsInline { get; set; }
}
