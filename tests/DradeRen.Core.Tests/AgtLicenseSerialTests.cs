namespace DradeRen.Core.Tests;
public class Placeholder { [Xunit.Fact] public void Runs() { } }
