/*
 * The operations that a caller's authorization token is checked for.
 */
namespace Oblatix.CyveTor.Shared.Security;

public enum Operation
{
    Account,
    Admin,
    Manage,
    ModifySettings,
    ReportsViewing
}
