using System;
using System.Linq;
using System.Reflection;
using System.ComponentModel;

public static class EnumExtension      //used when putting cards in the scene to match text to enum values for retrieving explanation text 
{
    /// <summary>
    /// Returns the member's Description attribute text, or its name when there is none. A value
    /// with no single named member falls back to ToString.
    /// </summary>
    public static string GetDescription(this Enum GenericEnum)
    {
        Type genericEnumType = GenericEnum.GetType();
        MemberInfo[] memberInfo = genericEnumType.GetMember(GenericEnum.ToString());
        if ((memberInfo != null && memberInfo.Length > 0))
        {
            var _Attribs = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
            if ((_Attribs != null && _Attribs.Count() > 0))
            {
                return ((DescriptionAttribute)_Attribs.ElementAt(0)).Description;
            }
        }
        return GenericEnum.ToString();
    }
}
