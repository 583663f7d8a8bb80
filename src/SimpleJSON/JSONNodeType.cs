namespace SimpleJSON
{
    //-----------------------------
    // Node kinds, as reported by JSONNode.Tag

    public enum JSONNodeType
    {
        None,       // a missing value (JSONLazyCreator)
        Object,
        Array,
        String,
        Number,
        Boolean,
        Null
    }
}
