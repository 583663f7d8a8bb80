/*
 * Pins down the SimpleJSON behaviours the app relies on. It parses literal text and checks typed
 * casts, comparisons with null, foreach over objects and arrays, writes through missing keys, and
 * the text written back.
 */
using System.Collections.Generic;
using SimpleJSON;
using Xunit;

namespace App.Tests
{
    // The SimpleJSON rules the app rests on: server replies are parsed, read by key (a missing
    // key reads as null and converts to the type's default) and written back as compact text.
    public class JsonTests
    {
        [Fact]
        public void ParsesAndPrintsBackTheSameText()
        {
            // The text holds an escaped quote, a newline and a backslash, plus every value kind.
            // The round trip shows that escapes, key order and spacing come back unchanged.
            string text = "{\"name\":\"Иван \\\"И\\\"\\n\\\\\",\"id\":42,\"n\":-2.5,\"ok\":true,\"del\":false,"
                + "\"photo\":null,\"list\":[1,\"two\",{\"k\":[]}]}";
            JSONNode data = JSON.Parse(text);

            Assert.Equal(text, data.ToString());
            Assert.Equal("Иван \"И\"\n\\", (string)data["name"]);
            Assert.IsType<JSONNumber>(data["id"]);
            Assert.Equal(42, (int)data["id"]);
            Assert.Equal(-2.5, (double)data["n"]);
            Assert.True((bool)data["ok"]);
            Assert.False((bool)data["del"]);
            // A JSON null compares equal to null with ==, and its string cast is null.
            Assert.True(data["photo"] == null);
            Assert.Null((string)data["photo"]);
            Assert.Equal(3, data["list"].Count);
            Assert.Equal("two", (string)data["list"][1]);
            Assert.Equal("[]", data["list"][2]["k"].ToString());
        }

        [Fact]
        public void ReadsUnicodeEscapesQuotedNumbersAndUnquotedKeys()
        {
            // Unicode escapes are decoded and \/ reads as /. On output the letters are written
            // unescaped and / bare, so the printed text differs from the input.
            JSONNode data = JSON.Parse("{\"s\":\"\\u0416\\u0443\\/\",\"q\":\"17\"}");

            Assert.Equal("Жу/", (string)data["s"]);
            // q remains a string node, yet the int cast and the comparison with 17 both read its
            // digits as a number.
            Assert.IsType<JSONString>(data["q"]);
            Assert.Equal(17, (int)data["q"]);
            Assert.True(data["q"] == 17);
            Assert.Equal("{\"s\":\"Жу/\",\"q\":\"17\"}", data.ToString());
            // Keys without quotes are accepted and the space after the comma is dropped; printing
            // adds the quotes.
            Assert.Equal("{\"id\":5,\"status\":1}", JSON.Parse("{id:5, status:1}").ToString());
        }

        [Fact]
        public void ForeachGivesKeysOfObjectsAndEmptyKeysOfArrays()
        {
            var seen = new List<string>();
            foreach (KeyValuePair<string, JSONNode> pair in JSON.Parse("{\"a\":1,\"b\":[2,3]}"))
                seen.Add(pair.Key + "=" + pair.Value.ToString());
            // Array elements come as pairs with an empty key, as "=2" and "=3" show.
            foreach (KeyValuePair<string, JSONNode> pair in JSON.Parse("[2,3]"))
                seen.Add(pair.Key + "=" + (int)pair.Value);
            // A missing member enumerates as empty, so the loop body never runs.
            foreach (KeyValuePair<string, JSONNode> pair in JSON.Parse("{}")["missing"])
                seen.Add("never");

            Assert.Equal(new[] { "a=1", "b=[2,3]", "=2", "=3" }, seen);
        }

        [Fact]
        public void MissingKeyEqualsNullAndIsAddedOnlyWhenAssigned()
        {
            JSONNode data = JSON.Parse("{\"a\":1}");

            // Reading missing keys, even two levels deep, adds nothing, as the unchanged ToString
            // shows.
            Assert.True(data["b"] == null);
            Assert.False(data["b"] != null);
            Assert.True(data["b"]["c"] == null);
            Assert.Equal("{\"a\":1}", data.ToString());

            // Assigning through the missing b creates it as an object, and both keys land in it in
            // order.
            data["b"]["c"] = "x";
            data["b"]["d"] = 2;
            Assert.Equal("{\"a\":1,\"b\":{\"c\":\"x\",\"d\":2}}", data.ToString());

            JSONNode list = JSON.Parse("[1]");
            Assert.True(list[3] == null);
            // Assigning under index 3 of a one-element array appends a single element; the result
            // has two items, not four.
            list[3]["k"] = true;
            Assert.Equal("[1,{\"k\":true}]", list.ToString());
        }

        [Fact]
        public void MissingKeyConvertsToTheDefault()
        {
            JSONNode data = JSON.Parse("{}");

            Assert.Equal(0, (int)data["x"]);
            Assert.False((bool)data["x"]);
            Assert.Null((string)data["x"]);
            Assert.Equal(0.0, (double)data["x"]["y"]);
            // None of the default reads above added a key, so the object stays empty.
            Assert.Equal(0, data.Count);
        }
    }
}
