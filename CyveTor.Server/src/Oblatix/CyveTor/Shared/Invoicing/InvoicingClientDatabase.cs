/*
 * The invoicing clients store, a collaborator of UserService. Nothing in the server calls a member of it.
 */
namespace Oblatix.CyveTor.Shared.Invoicing;

public class InvoicingClientDatabase;
