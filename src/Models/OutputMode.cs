namespace ShrinkIt.Models;

public enum OutputMode
{
    /// <summary>Writes &lt;name&gt;-compressed&lt;ext&gt; beside the original.</summary>
    SameFolder,
    /// <summary>Writes &lt;name&gt;&lt;ext&gt; into CustomOutputFolder.</summary>
    CustomFolder,
    /// <summary>Replaces the original once the compressed file is fully written.</summary>
    Overwrite,
}
