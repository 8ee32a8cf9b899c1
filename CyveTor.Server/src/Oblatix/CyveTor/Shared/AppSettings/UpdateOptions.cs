/*
 * How an updater stores a value: None removes the key when the value is null, AlwaysStore keeps
 * the value whatever it is.
 */
namespace Oblatix.CyveTor.Shared.AppSettings;

public enum UpdateOptions
{
    None,
    AlwaysStore
}
