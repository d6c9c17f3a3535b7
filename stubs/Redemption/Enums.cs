// Stand-in for Outlook Redemption: the enumerations that PSTReader uses.
namespace Redemption
{
    public enum rdoGender
    {
        olUnspecified = 0,
        olFemale = 1,
        olMale = 2
    }

    public enum rdoUserPropertyType
    {
        olText = 1
    }

    public enum rdoSaveAsType
    {
        olVCard = 6
    }
}
