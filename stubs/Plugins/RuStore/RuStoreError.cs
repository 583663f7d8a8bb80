// Stand-in for the RuStore SDK: the error a RuStore call reports through its onFailure callback.
namespace RuStore
{
	public class RuStoreError
	{
		public string name;
		public string description;

		public RuStoreError (string name, string description)
		{
			this.name = name;
			this.description = description;
		}

		public override string ToString ()
		{
			return name + ": " + description;
		}
	}
}
