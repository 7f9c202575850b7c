/*
 * Declares explicitly numbered enums for launch kind, page scope and print kind. The explicit
 * integers fix each member's numeric value when it is cast or stored.
 */
using EPPlus.Data;

namespace EPPlus.Util
{
    public enum LaunchType
    {
        Nomal = 0,
        SaveFile = 1,
        Gallery = 2,
        CreatePlus = 3,
        Tool = 4,
        ExternalApp = 5
    }

    public enum PrintPage
    {
        AllPages = 0,
        CurrentPage = 1
    }

    public enum PrintType
    {
        NewEdit = 0,
        ReEdit = 1,
        DiscTest = 2,
        CardTest = 3,
        ToolPrintDrop = 4,
        ToolPrintClip = 5,
        ToolClipEdit = 6,
        GalleryPrint = 7,
        CreatePlus = 8,
    }
}
