/*
 * Tests JsonTree: parsing JSON text, reading by dotted paths with array indexes and defaults,
 * writing through missing intermediate nodes, falling back to a prototype, refusing writes while
 * frozen, parsing id/count lists and adding by percent. Each test builds its own trees, so the
 * tests share no state.
 */
using System.Collections.Generic;
using Xunit;

// JsonTree carries every config row, request and reply; these are the rules the jobs rest on.
public class JsonTreeTests
{
    [Fact]
    public void ParsesNestedJsonAndLooksUpPaths()
    {
        var t = new JsonTree();
        Assert.True(t.SetJsonString("{\"actor\":{\"name\":\"ann\",\"level\":7,\"heroes\":[{\"id\":\"h1\"},{\"id\":\"h2\"}]},\"rate\":1.5}"));
        Assert.Equal("ann", t.GetString("actor.name"));
        Assert.Equal(7, t.GetInt("actor.level"));
        // A numeric path segment indexes an array from zero, so "heroes.1" is the second element
        // and its id is h2.
        Assert.Equal("h2", t.GetString("actor.heroes.1.id"));
        Assert.Equal(1.5f, t.GetFloat("rate"));
        // Index 5 is past the end of the two-element array, so the read gives an empty string
        // instead of throwing.
        Assert.Equal("", t.GetString("actor.heroes.5.id"));
        // A missing key gives the passed default, 3.
        Assert.Equal(3, t.GetInt("actor.missing", 3));
        // Malformed text makes SetJsonString return false instead of throwing.
        Assert.False(t.SetJsonString("{not json"));
    }

    [Fact]
    public void WritesCreateIntermediateTreesAndPrototypeFillsGaps()
    {
        var proto = JsonTree.Create("hp", 100, "name", "base");
        var t = JsonTree.Create("name", "own");
        // With the prototype set, hp (100) comes from proto, while t's own name "own" takes
        // precedence over proto's "base".
        t.prototype = proto;
        // No "stats" node exists yet; the write creates it as a subtree.
        t.SetInt("stats.atk", 5);
        Assert.Equal(5, t.GetSubJsonTree("stats").GetInt("atk"));
        Assert.Equal("own", t.GetString("name"));
        Assert.Equal(100, t.GetInt("hp"));
        // hp reads through the prototype but is not held by t itself.
        Assert.False(t.HaveOwnValue("hp"));
        // AddInt returns the new value: 5 + 2 = 7.
        Assert.Equal(7, t.AddInt("stats.atk", 2));
    }

    [Fact]
    public void FrozenTreeRefusesWrites()
    {
        var t = JsonTree.Create("a", 1);
        t.frozen = true;
        Assert.Equal("jsontree is frozen!", Assert.Throws<System.Exception>(() => t.SetJsonString("a", "2")).Message);
        // The refused write leaves the old value 1 in place.
        Assert.Equal(1, t.GetInt("a"));
    }

    [Fact]
    public void IdCountListsParse()
    {
        // The flat list alternates id and count, so "i1,2,i2,5" becomes (i1, 2) and (i2, 5), which
        // is two entries.
        List<ID_Count> l = JsonTree.ToID_CountArray("i1,2,i2,5");
        Assert.Equal(2, l.Count);
        Assert.Equal("i2", l[1].id);
        Assert.Equal(5, l[1].count);
    }

    // A percent bonus adds that share of the tree's own value (damage, heals and stats rest on it).
    [Fact]
    public void AddByPercentAddsThatShareOfTheOwnValue()
    {
        var t = JsonTree.Create("atk", 100, "name", "x");
        t.AddByPercent(JsonTree.Create("atk", 0.5f, "name", "y"));
        // 100 + 0.5 × 100 = 150.
        Assert.Equal(150f, t.GetFloat("atk"));
    }
}
