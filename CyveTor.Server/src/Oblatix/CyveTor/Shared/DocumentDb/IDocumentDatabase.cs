/*
 * A store kept in the document database; Configure builds its document database and must run
 * before any other call (the start runs it for every registered one).
 */
namespace Oblatix.CyveTor.Shared.DocumentDb;

public interface IDocumentDatabase
{
    void Configure();
}
