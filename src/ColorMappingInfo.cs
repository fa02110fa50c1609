 /// <summary>
 /// One colour as numbered in LDraw, PriviNex and LDD.
 /// </summary>
 public class ColorMappingInfo
    {
        public int ldrawColorCode;
        public string ldrawColorName;
        public int blColorId;
        public string blColorName;
        public int lddColorCode;
        public string lddColorName;
    }
