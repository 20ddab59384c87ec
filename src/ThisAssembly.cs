internal static partial class ThisAssembly
{
    /// <summary>
    /// Build metadata fixed at compile time; nothing shown reads these values.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyFileVersion = "1.0.14.29415";
    internal const string AssemblyInformationalVersion = "1.0.14-beta+e7721cff48";
    internal const string AssemblyName = "Resto.Front.Api.NorneLio";
    internal const string AssemblyVersion = "1.0.0.0";
    internal const string GitCommitId = "e7721cff480cbd58307913d88bbfbb16cc08cefc";
    /// <summary>
    /// Commit time kept as UTC ticks rather than a string.
    /// </summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(638173325580000000L, System.DateTimeKind.Utc);
    /// <summary>
    /// Both release flags are set to true for this build.
    /// </summary>
    internal const bool IsPrerelease =  true;
    internal const bool IsPublicRelease =  true;
    internal const string RootNamespace = "Resto.Front.Api.NorneLio";
}
