// Stand-in for the PropertyTools library, which is not served here: the Description attribute of
// PropertyTools.DataAnnotations that gives EvKit's enum members their display names. It is a
// System.ComponentModel.DescriptionAttribute, so code that reads those finds it too.
namespace PropertyTools.DataAnnotations
{
    public class DescriptionAttribute : System.ComponentModel.DescriptionAttribute
    {
        public DescriptionAttribute(string description) : base(description)
        {
        }
    }
}
