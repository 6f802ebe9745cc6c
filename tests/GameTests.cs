using Xunit;

public class GameTests
{
    [Fact]
    public void Placeholder() { }
}
