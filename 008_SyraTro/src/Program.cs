// The build number that the assembly's version attributes carry (AssemblyInfo.cs).
internal static class Program
{
    internal const string BuildId = "1.0.0.0";
}
