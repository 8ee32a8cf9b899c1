/*
 * One tag combination: a tag (an activity group) and the plug-in's own data for it as JSON (for
 * example the item of the outside system that time with this tag is booked to).
 */
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Server.Plugins.TagCombinationsStore.Models;

public record StoredTagCombination(string Tag, JObject? CustomData);
