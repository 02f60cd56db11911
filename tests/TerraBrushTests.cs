/*
 * Drives the terrain painter through the same Session host: a text heightmap becomes an 8 by 8
 * terrain, commands set up the brush and the layer rules, and the tests read the alphamaps and
 * splat pixels back. Setup builds the common script of terrain, init, brush size, start and layer
 * 1, and each test appends its strokes and rule changes. Most checks read row 4 of the alphamaps,
 * where the ramp's columns 0 to 3 and the flat columns 4 to 7 can be told apart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TerraBrush;
using UnityEngine;
using Xunit;

public class TerraBrushTests
{
    /// <summary>
    /// 8 x 8 samples rising westward: heights 0, 2, 4, 6 along x, then flat at 6.
    /// </summary>
    static string Ramp()
    {
        string file = Session.Temp("ramp.txt");
        File.WriteAllLines(file, Enumerable.Repeat("0 2 4 6 6 6 6 6", 8));
        return file;
    }

    static string[] Setup(int brushSize, params string[] more)
    {
        // The terrain line ends in 3, and init is expected to make three prototypes, one per
        // layer.
        return new[] { "terrain " + Ramp() + " 3", "tb init", "tb brush " + brushSize, "tb start", "tb set currentTexture 1" }.Concat(more).ToArray();
    }

    /// <summary>
    /// The columns of row 4 where the layer holds the weight.
    /// </summary>
    static int[] Columns(int layer)
    {
        // GetAlphamaps indexes [y, x, layer], so maps[4, x, layer] walks along row 4; above 0.5
        // means the layer holds most of the weight.
        float[,,] maps = Host.brush.TerrainData.GetAlphamaps(0, 0, 8, 8);
        return Enumerable.Range(0, 8).Where(x => maps[4, x, layer] > 0.5f).ToArray();
    }

    [Fact]
    public void InitializeMakesAPrototypePerLayerAndTheDataOfEveryPoint()
    {
        Session.Play("terrain " + Ramp() + " 3", "tb init");
        Assert.Equal(new[] { 0, 1, 2 }, Host.brush.prototypes.Select(p => p.texture));
        Assert.Equal(new[] { 0, 1, 2 }, Host.brush.prototypeOrder);
        // At x = 1 the ramp rises 2 per sample, so the slope is atan(2) ≈ 63.43° and the normal,
        // along (−2, 1, 0)/√5, has x ≈ −0.894.
        PointData slope = Host.brush.GetPointData(1, 5);
        Assert.Equal(2, slope.height);
        Assert.Equal(63.43f, slope.slope, 1);
        Assert.True(slope.normal.x < -0.8f);
        Assert.Equal(0, Host.brush.GetPointData(6, 1).slope);
        // 0.5 × 8 = 4 and 0.99 × 8 = 7.92, which is expected to land on 7.
        Point p = Host.brush.GetSplatPosition(new Vector2(0.5f, 0.99f));
        Assert.Equal(new[] { 4, 7 }, new[] { p.x, p.y });
    }

    [Fact]
    public void LoadBrushMakesTheStrengthsAndTheProjectorWithTheBrushShader()
    {
        Session.Play(Setup(4));
        Assert.True(Host.brush.IsBrushAssigned);
        Assert.Equal("Projector/TerraBrush", Host.brush.previewProjector.material.shader.name);
        Assert.Equal(1.75f, Host.brush.previewProjector.orthographicSize);
    }

    [Fact]
    public void AStrokeRaisesTheLayerWhereTheSlopeHeightAndFacingRulesPass()
    {
        // With minSlope 30 only the ramp's columns 0 to 3 take layer 1, and the flat columns keep
        // layer 0.
        Session.Play(Setup(16, "tb set 1 minSlope 30", "tb paint 0.5 0.5"));
        Assert.Equal(new[] { 0, 1, 2, 3 }, Columns(1));
        Assert.Equal(new[] { 4, 5, 6, 7 }, Columns(0));

        // A brush of 3 centred at x = 4 covers columns 3 to 5.
        Session.Play(Setup(3, "tb paint 0.5 0.5"));
        Assert.Equal(new[] { 3, 4, 5 }, Columns(1));

        // maxHeight 3 keeps columns 0 and 1, at heights 0 and 2.
        Session.Play(Setup(16, "tb set 1 maxHeight 3", "tb paint 0.5 0.5"));
        Assert.Equal(new[] { 0, 1 }, Columns(1));

        Session.Play(Setup(16, "tb set 1 heightControls true", "tb set 1 maxHeight 3", "tb set 1 heightBlend 2", "tb paint 0.5 0.5"));
        // Pixel 4 × 8 + 2 = 34 is row 4, column 2, at height 4: past maxHeight 3 but within the
        // blend of 2, so the weight splits into 128 green for layer 1 and 128 red for layer 0.
        Color32 blended = Host.brush.splatTextures[0].GetPixels32()[4 * 8 + 2];
        Assert.Equal(new[] { 128, 128 }, new[] { (int)blended.g, blended.r });

        // West passes on the ramp, whose normals point toward −x, and East passes nowhere.
        Session.Play(Setup(16, "tb set 1 normalDirection West", "tb paint 0.5 0.5"));
        Assert.Equal(new[] { 0, 1, 2, 3 }, Columns(1));
        Session.Play(Setup(16, "tb set 1 normalDirection East", "tb paint 0.5 0.5"));
        Assert.Empty(Columns(1));
    }

    [Fact]
    public void PaintWholeTerrainClearsThenPaintsTheEnabledPrototypesInOrder()
    {
        // With layer 0 disabled and clearBeforePaint on, paintall wipes the earlier layer 2
        // stroke, then paints in the given order, the later layer winning where both rules pass: 0
        // 2 1 gives layer 1 all of columns 0 to 3, and 0 1 2 lets layer 2 retake columns 0 and 1.
        string[] rules = { "tb set currentTexture 2", "tb paint 0.5 0.5", "tb set 0 enabled false", "tb set 1 minSlope 30", "tb set 2 maxHeight 3", "tb set clearBeforePaint true" };
        Session.Play(Setup(16, rules).Concat(new[] { "tb order 0 2 1", "tb paintall" }).ToArray());
        Assert.Equal(new[] { 0, 1, 2, 3 }, Columns(1));
        Assert.Equal(new[] { 4, 5, 6, 7 }, Columns(0));

        Session.Play(Setup(16, rules).Concat(new[] { "tb order 0 1 2", "tb paintall" }).ToArray());
        Assert.Equal(new[] { 0, 1 }, Columns(2));
        Assert.Equal(new[] { 2, 3 }, Columns(1));
    }

    [Fact]
    public void ClearPutsAllTheWeightBackOnLayerZero()
    {
        Session.Play(Setup(16, "tb paint 0.5 0.5", "tb clear"));
        // The stroke covered all 8 columns, so clear is checked across the whole row, and one undo
        // brings the stroke back.
        Assert.Equal(8, Columns(0).Length);
        Assert.Empty(Columns(1));
        Host.Run("tb undo");
        Assert.Equal(8, Columns(1).Length);
    }

    [Fact]
    public void UndoAndRedoRestoreTheExactPixelsFiveStepsDeep()
    {
        Session.Play(Setup(2));
        var states = new List<Color32[]> { Host.brush.splatTextures[0].GetPixels32() };
        for (int k = 1; k <= 6; k++)
        {
            // Each stroke lands at a different column, k + 0.5 out of 8.
            Host.Run(FormattableString.Invariant($"tb paint {(k + 0.5f) / 8} 0.5"));
            states.Add(Host.brush.splatTextures[0].GetPixels32());
        }
        for (int i = 0; i < 6; i++)
            Host.Run("tb undo");
        // Six undos stop at states[1], not states[0], so five steps are kept; two redos then reach
        // states[3].
        Assert.Equal(states[1], Host.brush.splatTextures[0].GetPixels32());
        Host.Run("tb redo");
        Host.Run("tb redo");
        Assert.Equal(states[3], Host.brush.splatTextures[0].GetPixels32());

        // A new stroke after undo drops the redo history, and undoing it returns to states[3].
        Host.Run("tb paint 0.0625 0.5");
        Assert.False(Host.brush.undoManager.CanRedo);
        Host.Run("tb undo");
        Assert.Equal(states[3], Host.brush.splatTextures[0].GetPixels32());
    }

    [Fact]
    public void PaintingStartsAndStopsAndStartRemovesTheComponentOutsideTheEditor()
    {
        Session.Play(Setup(4));
        Assert.True(Host.brush.isPainting);
        Host.Run("tb stop");
        Assert.False(Host.brush.isPainting || Host.brush.previewProjector.enabled);

        Session.Play();
        // With isEditor false, a newly loaded terrain is expected to end up without a TerraBrush
        // component.
        Application.isEditor = false;
        Host.Run("terrain " + Ramp() + " 3");
        Assert.Null(Session.Named("Terrain").GetComponent<TerraBrush.TerraBrush>());
    }

    [Fact]
    public void RulesPassWithinTheirBlends()
    {
        var prototype = new Prototype(0) { minSlope = 20, slopeBlend = 5, minHeight = 10, heightBlend = 2, normalDirection = Prototype.CardinalDirection.North, normalBlendStart = 0.2f };
        var facingNorth = new Vector3(0, 0.9f, 0.3f);
        // PointData takes height, slope and normal in that order: slope 15 is minSlope 20 less
        // slopeBlend 5 and passes, where 14.9 fails; height 8 is minHeight 10 less heightBlend 2,
        // where 7.9 fails; slope 95 also passes; against North with normalBlendStart 0.2, (0, 0.9,
        // 0.3) passes and (0, 1, 0.1) fails.
        Assert.True(prototype.IsSatisfied(new PointData(8, 15, facingNorth)));
        Assert.True(prototype.IsSatisfied(new PointData(8, 95, facingNorth)));
        Assert.False(prototype.IsSatisfied(new PointData(8, 14.9f, facingNorth)));
        Assert.False(prototype.IsSatisfied(new PointData(7.9f, 15, facingNorth)));
        Assert.False(prototype.IsSatisfied(new PointData(8, 15, new Vector3(0, 1, 0.1f))));
    }
}
