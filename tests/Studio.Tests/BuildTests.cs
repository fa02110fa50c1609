using Xunit;

public class BuildTests
{
	[Fact]
	public void StyleHelperNamesEachArrowStyle()
	{
		Assert.Equal("arrow-head-line-dropdown", Ins_StyleHelper.ArrowStyle.GetArrowStyleDropdownIconName(Ins_StyleHelper.ArrowStyleT.Line));
	}
}
