/// <summary>
/// Holds constant version strings for Fody and its NullGuard add-in.
/// </summary>
internal class ProcessedByFody
{
   internal const string FodyVersion = "4.0.2.0";
   internal const string NullGuard = "1.8.7.0";
}
