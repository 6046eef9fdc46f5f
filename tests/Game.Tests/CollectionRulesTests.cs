using System;
using System.Linq;
using Xunit;

public class CollectionRulesTests
{
    [Fact]
    public void ShuffleYieldsEveryElementOnceAndLeavesTheSourceAlone()
    {
        int[] source = Enumerable.Range(1, 20).ToArray();
        int[] shuffled = source.Shuffle(new Random(7)).ToArray();
        Assert.Equal(source.OrderBy(x => x), shuffled.OrderBy(x => x));
        Assert.Equal(Enumerable.Range(1, 20), source);
        Assert.Throws<ArgumentNullException>(() => ((int[])null).Shuffle(new Random()));
    }
}
