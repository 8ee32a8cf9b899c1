/*
 * One settings value: a JSON text stored under a key in a scope.
 */
namespace Oblatix.CyveTor.Shared.Entities;

public class Setting
{
    public string Scope { get; set; } = "";
    public string Key { get; set; } = "";
    public string Value { get; set; } = "";
}
