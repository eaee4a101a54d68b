using Xunit;

public class SmokeTests : GameTest
{
    [Fact]
    public void SplashThenGame()
    {
        Do("wait 4");
        Assert.Contains("STAGE 1", Show());
    }
}
