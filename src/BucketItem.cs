/*
 * Holds one part entry for a bucket: its model file, LDraw color code, description, quantities and
 * expand state. Equality and the cached hash both use model file name, color code and the
 * group-representative flag, and each of those three setters recomputes the hash. Setting
 * Description clears and rebuilds two caches derived from its text: a count of every digit run,
 * and a list of the numbers found in "N x N" or "N x N x N" sizes. The lowercase text and the
 * StudioColor are built lazily on first read, and changing ColorCode clears the cached color.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;

public class BucketItem
{
    public VoidDelegate onCollapsingStateChanged;

    private string modelName = string.Empty;
    private string modelFileName = string.Empty;
    private string description = string.Empty;
    private string descriptionLowerCase;
    private int colorCode;
    private Dictionary<string, int> numberCountMap;
    private List<int> numberList;
    private int hashCode;
    private bool m_IsExpanding = false;
    private StudioColor m_StudoiColor;

    public BucketItem()
    {
        colorCode = 16; //LDraw default color code, 16 rather than -1.
        hashCode = 0;
    }

    /// <summary>
    /// Copies identity and flags but not qty, usedQty or ParentCategory, so the copy starts with
    /// zero quantities and no parent.
    /// </summary>
    public BucketItem(BucketItem other)
    {
        Description = other.Description;
        // A source using the default code 16 is given the current building palette color instead,
        // so the copy carries a concrete color.
        if (other.ColorCode == 16)
        {
            ColorCode = BelleMex.Instance.BuildingPaletteColor.LDrawColorCode;
        }
        else
        {
            ColorCode = other.ColorCode;
        }
        modelName = other.modelName;
        ModelFileName = other.ModelFileName;
        IsGroupRepresentative = other.IsGroupRepresentative;
        IsASubmodelItem = other.IsASubmodelItem;
        IsPin = other.IsPin;
    }

    public int qty { get; set; }

    public int usedQty { get; set; }

    public Bucket ParentCategory { get; set; }

    public string ModelFileName
    {
        get { return modelFileName; }
        set
        {
            modelFileName = value;
            // Equals compares this field, so the cached hash must be refreshed on every change or
            // equal items could hash differently.
            updateHashCode();
        }
    }

    public string ModelName
    {
        get { return modelName; }
        set
        {
            modelName = value;
            if (modelName == null)
                modelName = string.Empty;
        }
    }

    public string Description
    {
        get { return description; }
        set
        {
            description = value;
            if (description == null)
                description = string.Empty;
            // The caches are nulled first because updateNumberCountMap only rebuilds the ones that
            // are null.
            descriptionLowerCase = null;
            numberCountMap = null;
            numberList = null;

            updateNumberCountMap();
        }
    }

    public string DescriptionLowerCase {
        get {
            // Built on first read after each Description change; ToLower uses the current culture.
            if (descriptionLowerCase == null)
            {
                if (description == null || (description == string.Empty))
                {
                    descriptionLowerCase = string.Empty;
                }
                else
                {
                    descriptionLowerCase = description.ToLower();
                }
            }
            return descriptionLowerCase;
        }
    }

    public Dictionary<string, int> NumberCountMap {
        get {
            if (numberCountMap == null)
            {
                updateNumberCountMap();
            }
            return numberCountMap;
        }
    }

    public List<int> NumberList
    {
        get
        {
            if (numberList == null)
            {
                updateNumberCountMap();
            }
            return numberList;
        }
    }

    private bool m_IsGroupRepresentative;

    public bool IsGroupRepresentative
    {
        get { return m_IsGroupRepresentative; }
        set
        {
            m_IsGroupRepresentative = value;
            updateHashCode();
        }
    }

    public bool IsASubmodelItem { get; set; }

    public bool IsPin { get; set; }

    /// <summary>
    /// The callback fires only on a real change, so setting the same value twice raises no event.
    /// </summary>
    public bool IsExpanding
    {
        get { return m_IsExpanding; }
        set {
            if (m_IsExpanding == value)
                return;

            m_IsExpanding = value;
            if (onCollapsingStateChanged != null)
                onCollapsingStateChanged.Invoke();
        }
    }

    /// <summary>
    /// Returns true when every number in numCountMap occurs in this description at least as often.
    /// For "Brick 2 x 4" the map is {"2":1,"4":1}, so {"4":1} passes and {"2":2} fails. An empty
    /// query returns true.
    /// </summary>
    public bool isValidForNumberCount(Dictionary<string, int> numCountMap)
    {
        int count;
        foreach (var pair in numCountMap.Keys)
        {
            if (numberCountMap.TryGetValue(pair, out count))
            {
                if (numCountMap[pair] > count)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        return true;
    }

    private void updateNumberCountMap()
    {
        if (numberCountMap == null)
        {
            numberCountMap = new Dictionary<string, int>();

            // Extract the number portion from description
            MatchCollection matches = Regex.Matches(Description, @"\d+");
            int count = 0;
            foreach (Match match in matches)
            {
                var number = match.Value;
                if (numberCountMap.TryGetValue(number, out count))
                {
                    numberCountMap[number] = count + 1;
                }
                else
                {
                    numberCountMap[number] = 1;
                }
            }
        }

        if (numberList == null) {
            numberList = new List<int>();
            // Get the Matches for "NUMxNUMxNUM" and "NUMxNUM"
            MatchCollection matches = Regex.Matches(Description, @"\d+ x \d+ x \d+|\d+ x \d+");
            foreach (var m in matches)
            {
                foreach (var number in ((Match)m).Value.Split('x'))
                {
                    // Splitting on 'x' leaves surrounding spaces, which Trim removes before
                    // parsing.
                    numberList.Add(int.Parse(number.Trim()));
                }
            }
        }
    }

    public int ColorCode
    {
        get { return colorCode; }
        set
        {
            colorCode = value;
            // The cached color belongs to the old code and is looked up again on the next read.
            m_StudoiColor = null;
            updateHashCode();
        }
    }

    public StudioColor StudioColor
    {
        get {
            // Common case, when colorCode is 16, there is no color, avoid the ColorLibrary.Instance.GetStudioColorForLDrawCode to speed up.
            if (colorCode == 16)
            {
                return null;
            }
            if (m_StudoiColor == null)
            {
                m_StudoiColor = ColorLibrary.Instance.GetStudioColorForLDrawCode (colorCode);
            }
            return m_StudoiColor;
        }
    }

    private void updateHashCode()
    {
        // For file "3001.dat", color 4 and flag false this hashes the string "3001.dat_4_False".
        hashCode = (modelFileName + "_" + colorCode + "_" + IsGroupRepresentative).GetHashCode();
    }

    public override bool Equals(object obj)
    {
        var item = obj as BucketItem;
        // Uses the same three fields as the hash; the file name comparison is ordinal and
        // case-sensitive.
        return item != null &&
                ModelFileName.Equals(item.ModelFileName) &&
                ColorCode == item.ColorCode &&
                IsGroupRepresentative == item.IsGroupRepresentative;
    }

    public override int GetHashCode()
    {
        return hashCode;
    }

    public delegate void VoidDelegate();
}
