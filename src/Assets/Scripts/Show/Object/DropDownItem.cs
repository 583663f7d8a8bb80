/*
 * Pairs a key with its display text for one dropdown entry.
 */
namespace Assets.Scripts.Show.Object {
    public class DropDownItem {
        public string key;
        public string text;

        public DropDownItem(string _key, string _text) {
            key = _key;
            text = _text;
        }
    }
}
