namespace Sharp7;

/// <summary>
/// Word length codes for S7DrvTag.WordLen. The shared types have the same values as in S7NckConsts.
/// </summary>
public static class S7DrvConsts
{

    // WordLen
    // Data Types 
    public const int S7WLByte = 0x0002;
    public const int S7WLWord = 0x0004;
    public const int S7WLInt = 0x0005;
    public const int S7WLDWord = 0x0006;
    public const int S7WLDInt = 0x0007;
    public const int S7WLReal = 0x0008;

    //S7.DriveTag used to refer a Drive location via Name. 
    //Can be used a parameter to several S7Client functions
    public struct S7DrvTag
    {
        public int DONumber;
        public int ParameterNumber;
        public int Start;
        public int Elements;
        public int WordLen;
    };
}
