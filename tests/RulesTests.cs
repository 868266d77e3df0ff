/*
 * Calls drawing and scoring code directly in the test process. It checks flood fill on a small
 * texture and the choice of set winners on `LevelManager`, reaching its non-public members by
 * reflection.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The rules the jobs rest on, called in this process.</summary>
public class RulesTests
{
    [Fact]
    public void FloodFillStopsAtDiagonalBordersAndIgnoresItsOwnColour()
    {
        // First the whole 5×5 texture is made white; then a black diagonal from (0,0) to (4,4)
        // splits it into two triangles.
        Texture2D t = new Texture2D(5, 5, TextureFormat.RGB24, false);
        t.FloodFillArea(0, 0, Color.white);
        for (int i = 0; i < 5; i++)
            t.SetPixel(i, i, Color.black);
        t.FloodFillArea(4, 0, Color.red);
        // Filling again with the colour the area already has must leave the texture as it was.
        t.FloodFillArea(4, 0, Color.red);
        Assert.Equal((Color32)Color.red, (Color32)t.GetPixel(4, 0));
        // (3,2) turns red but (1,2) stays white, so the fill does not step diagonally between the
        // black pixels.
        Assert.Equal((Color32)Color.red, (Color32)t.GetPixel(3, 2));
        Assert.Equal((Color32)Color.black, (Color32)t.GetPixel(2, 2));
        Assert.Equal((Color32)Color.white, (Color32)t.GetPixel(0, 4));
        Assert.Equal((Color32)Color.white, (Color32)t.GetPixel(1, 2));
    }

    /// <summary>
    /// Gives one player per value its points, puts them in the private `listInSet`, runs
    /// `AddWinnerFromSet`, and returns the private `WinnerList`.
    /// </summary>
    static List<Player> WinnersOfSet(params int[] points)
    {
        LevelManager level = new GameObject("level").AddComponent<LevelManager>();
        List<Player> set = new List<Player>();
        foreach (int p in points)
        {
            Player player = new GameObject("p" + p).AddComponent<Player>();
            player.Points = p;
            set.Add(player);
        }
        BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
        typeof(LevelManager).GetField("listInSet", flags).SetValue(level, set);
        typeof(LevelManager).GetMethod("AddWinnerFromSet", flags).Invoke(level, null);
        Object.Destroy(level.gameObject);
        set.ForEach(p => Object.Destroy(p.gameObject));
        return (List<Player>)typeof(LevelManager).GetField("WinnerList", flags).GetValue(level);
    }

    [Fact]
    public void SetWinnerHasMostVotesAndTiesGoToAFurtherVote()
    {
        // Points 1,3,0,2 give one winner with 3; 2,0,2,1 give both players with 2; 1,1,0,1 give
        // three winners.
        List<Player> one = WinnersOfSet(1, 3, 0, 2);
        Assert.Single(one);
        Assert.Equal(3, one[0].Points);

        List<Player> tie = WinnersOfSet(2, 0, 2, 1);
        Assert.Equal(2, tie.Count);
        Assert.All(tie, p => Assert.Equal(2, p.Points));

        Assert.Equal(3, WinnersOfSet(1, 1, 0, 1).Count);
        // A lone player with zero points is still the single winner.
        Assert.Single(WinnersOfSet(0));
    }
}
