namespace SimpleJSON
{
    //-----------------------------
    // First byte of every node written by SerializeBinary

    public enum JSONBinaryTag : byte
    {
        Array = 1,      // int count, then the items
        Class = 2,      // int count, then a string key and its value for each entry
        String = 3,     // string
        Number = 4,     // double
        Bool = 5,       // bool
        Null = 6        // nothing more
    }
}
