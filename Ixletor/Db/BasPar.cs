/*
 * Holds settings in a name-to-text dictionary that is loaded from and saved to one database string
 * of entries in the form "name=>value~". The string constructor fills the dictionary, adhGetItem
 * and adhPutItem read and set values, and getStringForDb writes the string back. The static
 * adhGetItem reads one value straight from such a string.
 */
namespace Ixletor.Db;

public class BasPar : IEquatable<BasPar> {
    private Dictionary<string, string> _items = [];

	public BasPar() {
	}

	public BasPar(string values) {
        CreateDictFromString(values);
	}

    private void CreateDictFromString(string value) {
        var items = value.Split("~");
        foreach (var item in items) {
            var parts = item.Split("=>");
            // Entries without exactly one separator are skipped, such as the empty piece after the
            // final "~"; a repeated name makes Add throw.
            if (parts.Length == 2) {
                _items.Add(parts[0], parts[1]);
            }
        }
    }

    public string getStringForDb() {
        var result = string.Empty;
        foreach (var item in _items) {
            result += item.Key + "=>" + item.Value + "~";
        }
        return result;
    }

    public static string adhGetItem(string values, string tag) {
		var found = ("~" + values).IndexOf("~" + tag + "=>");
		if (found >= 0) {
			// In "a=>1~b=>2~", "~b=>" is found at 5 of "~a=>1~b=>2~", where b stands in the values, so
			// reading starts at 8 after the "=>" and stops at the "~" at 9 (or the end), giving "2".
			var start = found + tag.Length + 2;
			var end = values.IndexOf("~", start);
			return values[start..(end < 0 ? values.Length : end)];
		}
		else {
			return string.Empty;
		}
	}

	public string adhGetItem(string name) {
        if (!_items.TryGetValue(name, out var value)) {
            return string.Empty;
        }
        return value;
	}
	
	public void adhPutItem(string name, object value) {
		// Dates at midnight are stored without the time; booleans are stored as 1 or 0,
		// and null as empty text.
		var text = value switch {
            DateTime dateTime => dateTime.Hour > 0 || dateTime.Minute > 0
                ? dateTime.ToString("yyyy.MM.dd HH:mm")
                : dateTime.ToString("yyyy.MM.dd"),
            bool b => b ? "1" : "0",
            null => "",
            _ => $"{value}"
		};

        if (!_items.TryAdd(name, text)) {
            _items[name] = text;
        }
	}

    public override bool Equals(object? obj) {
        return Equals(obj as BasPar);
    }

    public bool Equals(BasPar? other) {
        return other != null &&
               _items.Count == other._items.Count && !_items.Except(other._items).Any();
    }

    public override int GetHashCode() {
        return HashCode.Combine(_items.Count);
    }
}
