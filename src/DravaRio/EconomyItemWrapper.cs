using System.Collections.Generic;
using HSMiniJSON;

namespace DravaRio {
    /// <summary>
    /// Collects item rewards by name for one event; items stays null until the first AddItem call.
    /// </summary>
    public class EconomyItemWrapper {
        public Dictionary<string, string> items;

        public EconomyItemWrapper() {
        }

        public void AddItem(string name, long amount) {
            if (items == null) {
                items = new Dictionary<string, string>();
            }
            // Dictionary.Add throws if the same name is added twice, so callers must merge
            // duplicates first.
            items.Add(name, amount.ToString());
        }

        public string ToJsonString() {
            // With no items added, this serializes a null dictionary.
            return Json.Serialize(items);
        }
    }
}
