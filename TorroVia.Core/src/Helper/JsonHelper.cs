/*
 * Reads and writes single values inside JSON text addressed by a dotted path such as "a.b[2].c".
 * ParsePath splits the path into segments. SelectToken walks a read-only JsonDocument for the
 * readers, and SetToken walks a mutable JsonNode tree for SetValueInJson, creating missing objects
 * on the way. Readers return null for blank arguments or for a path that selects nothing, while
 * SetValueInJson returns the input text whenever the value cannot be set.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace TorroVia.Core.Helper;

public static class JsonHelper
{
    /// <summary>
    /// Parses the text, writes newValue at the path and serializes the tree again in compact form.
    /// Invalid JSON, a root that is not an object, or any exception from SetToken is swallowed, and
    /// the input is returned unchanged; the same happens when SetToken returns false.
    /// </summary>
    public static string SetValueInJson<T>(string json, string settingPath, T newValue)
    {
        if (string.IsNullOrWhiteSpace(json) || string.IsNullOrWhiteSpace(settingPath))
        {
            return json;
        }
        try
        {
            var jsonNode = JsonNode.Parse(json) as JsonObject;
            if (SetToken(jsonNode, settingPath, JsonValue.Create(newValue)))
            {
                return JsonSerializer.Serialize(jsonNode);
            }
        }
        catch
        {
        }

        return json;
    }

    /// <summary>
    /// T is limited to value types so that a missing path can be reported as null. Invalid JSON
    /// makes Parse throw, and an element of the wrong kind, such as a string read as an int, makes
    /// Deserialize throw.
    /// </summary>
    public static T? GetValuefromJson<T>(string json, string settingPath) where T : struct
    {
        if (string.IsNullOrWhiteSpace(json) || string.IsNullOrWhiteSpace(settingPath))
        {
            return null;
        }
        // The selected element lives inside this document, so it has to be deserialized before the
        // using scope disposes the document.
        using var doc = JsonDocument.Parse(json);
        if (doc.RootElement.SelectToken(settingPath) is { } element)
        {
            return JsonSerializer.Deserialize<T>(element);
        }

        return null;
    }

    public static string? GetStringValuefromJson(string json, string settingPath)
    {
        if (string.IsNullOrWhiteSpace(json) || string.IsNullOrWhiteSpace(settingPath))
        {
            return null;
        }
        using var doc = JsonDocument.Parse(json);
        if (doc.RootElement.SelectToken(settingPath) is { } element)
        {
            return JsonSerializer.Deserialize<string>(element);
        }

        return null;
    }

    /// <summary>
    /// Returns the array at path as strings. With a blank arrayPath the array must hold strings
    /// itself; otherwise arrayPath is resolved inside each item, and items where it selects nothing
    /// are skipped. Example: {"a":[{"n":"x"},{"m":1}]} with path "a" and arrayPath "n" gives ["x"].
    /// </summary>
    public static IEnumerable<string?>? GetValuesFromArray(string json, string path, string arrayPath)
    {
        if (string.IsNullOrWhiteSpace(json) || string.IsNullOrWhiteSpace(path))
        {
            return null;
        }
        using var doc = JsonDocument.Parse(json);
        JsonElement? element = doc.RootElement.SelectToken(path);
        if (element.HasValue && element.Value.ValueKind == JsonValueKind.Array)
        {
            if (string.IsNullOrWhiteSpace(arrayPath))
            {
                return JsonSerializer.Deserialize<IEnumerable<string?>>(element.Value);
            }

            List<string?> values = [];
            foreach (var item in element.Value.EnumerateArray())
            {
                if (item.SelectToken(arrayPath) is { } value)
                {
                    values.Add(JsonSerializer.Deserialize<string?>(value));
                }
            }

            return values;
        }

        return null;
    }

    /// <summary>
    /// Returns the element's JSON text as written, so a string keeps its quotes and an object keeps
    /// all its markup.
    /// </summary>
    public static string? GetRawStringfromJsonElement(string json, string settingPath)
    {
        if (string.IsNullOrWhiteSpace(json) || string.IsNullOrWhiteSpace(settingPath))
        {
            return null;
        }
        using var doc = JsonDocument.Parse(json);
        if (doc.RootElement.SelectToken(settingPath) is { } element)
        {
            return element.GetRawText();
        }

        return null;
    }

    /// <summary>
    /// Walks the path one segment at a time. A segment of the form name[3] indexes an array. The
    /// form name[key=value] picks the first object item whose string property key equals value, and
    /// name[=value] picks the first string item equal to value. The wildcard form name[*] is
    /// handled separately. Any other segment is a plain property name, and a missing property, bad
    /// index or unmatched filter returns null.
    /// </summary>
    public static JsonElement? SelectToken(this JsonElement element, string path)
    {
        List<string> pathParts = ParsePath(path);
        JsonElement currentElement = element;

        foreach (var part in pathParts)
        {
            Match arrayIndexMatch = Regex.Match(part, @"([a-zA-Z0-9_]+)\[([0-9]+)\]");
            Match filterMatch = Regex.Match(part, @"([a-zA-Z0-9_]+)\[(([a-zA-Z0-9_]+)=([^\]]+)|\*)\]");
            Match rawStringMatch = Regex.Match(part, @"([a-zA-Z0-9_]+)\[=([^\]]+)\]");
            if (arrayIndexMatch.Success)
            {
                string propertyName = arrayIndexMatch.Groups[1].Value;
                int arrayIndex = int.Parse(arrayIndexMatch.Groups[2].Value);
                if (currentElement.TryGetProperty(propertyName, out var arrayElement) && arrayElement.ValueKind == JsonValueKind.Array && arrayElement.GetArrayLength() > arrayIndex)
                {
                    currentElement = arrayElement[arrayIndex];
                }
                else
                {
                    return null;
                }
            }
            else if (filterMatch.Success)
            {
                string propertyName = filterMatch.Groups[1].Value;
                bool isWildcard = filterMatch.Groups[2].Value.Equals("*");
                string? subPropertyName = filterMatch.Groups[3].Value; // for non-wildcard matches
                string? subPropertyValue = filterMatch.Groups[4].Value; // for non-wildcard matches
                bool matched = false;

                if (currentElement.TryGetProperty(propertyName, out var arrayElement) && arrayElement.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement item in arrayElement.EnumerateArray())
                    {
                        // For name[*] the walk ends here. The whole outer array is returned,
                        // ignoring any later segments, as soon as one item is itself an array; if
                        // no item is an array, nothing matches.
                        if (isWildcard && item.ValueKind == JsonValueKind.Array)
                        {
                            // return array
                            return arrayElement;
                        }
                        else if (item.ValueKind == JsonValueKind.Object && item.TryGetProperty(subPropertyName, out var subElement) && subElement.ValueKind == JsonValueKind.String && subElement.GetString() == subPropertyValue)
                        {
                            // Only string properties are compared, and the comparison is exact, so
                            // id=2 does not match the number 2. Example: "items[id=b].v" on
                            // {"items":[{"id":"a","v":1},{"id":"b","v":2}]} stops on the second
                            // item and then selects 2.
                            currentElement = item;
                            matched = true;
                            break;
                        }
                    }
                }

                // If no item matches in the filter or raw-string branch, the path selects nothing.
                if (!matched)
                {
                    return null;
                }
            }
            else if (rawStringMatch.Success)
            {
                string propertyName = rawStringMatch.Groups[1].Value;
                string valueToMatch = rawStringMatch.Groups[2].Value;
                bool matched = false;
                if (currentElement.TryGetProperty(propertyName, out var arrayElement) && arrayElement.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement item in arrayElement.EnumerateArray())
                    {
                        if (item.ValueKind == JsonValueKind.String && item.GetString() == valueToMatch)
                        {
                            currentElement = item;
                            matched = true;
                            break;
                        }
                    }
                }

                if (!matched)
                {
                    return null;
                }
            }
            else
            {
                // TryGetProperty needs an object, so stepping into an array, string or number
                // throws InvalidOperationException instead of returning null.
                if (currentElement.TryGetProperty(part, out var nextElement))
                {
                    currentElement = nextElement;
                }
                else
                {
                    return null;
                }
            }
        }

        return currentElement;
    }

    /// <summary>
    /// Only name[index] and plain names are understood here; filter forms are written as literal
    /// property names. Missing intermediate objects, or properties holding JSON null, are replaced
    /// with new objects, but arrays never are, so a missing or too-short array returns false.
    /// Example: "a.b" on {} produces {"a":{"b":newValue}}. Reaching a null node or an array with a
    /// plain segment throws.
    /// </summary>
    public static bool SetToken(JsonNode? node, string path, JsonNode newValue)
    {
        List<string> pathParts = ParsePath(path);
        JsonNode? currentNode = node;

        for (int i = 0; i < pathParts.Count; i++)
        {
            string part = pathParts[i];
            bool isLast = i == pathParts.Count - 1;
            Match arrayIndexMatch = Regex.Match(part, @"([a-zA-Z0-9_]+)\[([0-9]+)\]");

            if (arrayIndexMatch.Success)
            {
                string propertyName = arrayIndexMatch.Groups[1].Value;
                int arrayIndex = int.Parse(arrayIndexMatch.Groups[2].Value);

                if (currentNode[propertyName] is JsonArray array && array.Count > arrayIndex)
                {
                    if (isLast)
                    {
                        array[arrayIndex] = newValue;
                        return true;
                    }

                    currentNode = array[arrayIndex];
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (isLast)
                {
                    currentNode[part] = newValue;
                    return true;
                }

                if (currentNode[part] == null)
                {
                    currentNode[part] = new JsonObject();
                }

                currentNode = currentNode[part];
            }
        }
        // Reached only when ParsePath yields no segments, as it does for the path "..", so nothing
        // is written.
        return false;
    }

    /// <summary>
    /// Splits on dots and keeps a name together with one following bracket group, dropping empty
    /// pieces. Example: "a.b[2].c" gives "a", "b[2]" and "c", while "m[0][1]" gives "m[0]" and
    /// "[1]"; the bare "[1]" is later treated as a plain property name.
    /// </summary>
    private static List<string> ParsePath(string path)
    {
        List<string> parts = [];
        Regex regex = new(@"([^\.\[\]]+(\[[^\]]*\])?|\[[^\]]*\])", RegexOptions.Compiled);

        foreach (Match match in regex.Matches(path))
        {
            parts.Add(match.Value);
        }

        return parts;
    }
}
