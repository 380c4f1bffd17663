namespace Sharp7;

/// <summary>
/// Word length codes for S7NckTag.WordLen. Codes 0x0002 to 0x0007 equal those in S7DrvConsts.
/// </summary>
public static class S7NckConsts
{
    /// WordLen
    // Data Types 
    public const int S7WLBit = 0x0001;
    public const int S7WLByte = 0x0002;
    public const int S7WLChar = 0x0003;
    public const int S7WLWord = 0x0004;
    public const int S7WLInt = 0x0005;
    public const int S7WLDWord = 0x0006;
    public const int S7WLDInt = 0x0007;
    public const int S7WLDouble = 0x001A;
    public const int S7WLString = 0x001B;

    //S7.DriveTag used to refer a Drive location via Name. 
    //Can be used a parameter to several S7Client functions
    public struct S7NckTag
    {
        public int NckArea;
        public int NckUnit;
        public int NckModule;
        public int ParameterNumber;
        public int Start;
        public int Elements;
        public int WordLen;
    }
}
