using System.Text.Json.Nodes;
namespace Server
{
    public static class Account
    {
        public static void register() { }
    }
}
