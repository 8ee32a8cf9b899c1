/*
 * One language's words, looked up in Mapper by their key.
 */
namespace Oblatix.CyveTor.Shared.TranslationServices;

public record Translation(IReadOnlyDictionary<string, string> Mapper);
