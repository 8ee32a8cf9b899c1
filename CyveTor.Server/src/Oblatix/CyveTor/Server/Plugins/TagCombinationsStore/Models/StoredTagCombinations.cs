/*
 * The tag combinations that a plug-in keeps: one per tag.
 */
namespace Oblatix.CyveTor.Server.Plugins.TagCombinationsStore.Models;

public record StoredTagCombinations(StoredTagCombination[] TagCombinations);
