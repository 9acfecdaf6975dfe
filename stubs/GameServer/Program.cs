// Stands in for the game's server (see README): placeholder until the server stand-in is written.
public static class Program
{
	public static void Main(string[] args) { }
}
