/*
 * The three kinds of change a sync update can represent.
 */
namespace CyveTor.Server.Plugins.ConnectWisePSA.Sync.Update;

public enum UpdateType
{
  Create,
  Update,
  Delete
}
