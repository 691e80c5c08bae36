using XmlEditor;
using Xunit;

public class KeyValidatorTests
{
	[Fact]
	public void MadeUpKeyIsRefusedAndLeavesTheValues()
	{
		byte first = 7, second = 8, third = 9;
		// Neither a well-formed base64 key nor text that isn't base64 is accepted for this name.
		Assert.Equal(0, KeyValidator.VerifyKeyChecksum("Jane Doe", "QUJDREVGR0hJSktM", ref first, ref second, ref third, 0));
		Assert.Equal(0, KeyValidator.VerifyKeyChecksum("Jane Doe", "not base64!", ref first, ref second, ref third, 0));
		// A refused key leaves all three ref values as they were passed in.
		Assert.Equal(new byte[] { 7, 8, 9 }, new[] { first, second, third });
	}
}
