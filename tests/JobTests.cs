/*
 * Xunit tests for the hediff that a spawn comp puts on a mech whose overseer is a mechanitor.
 * xUnit makes a new instance for each test, so the constructor gives every test fresh defs and
 * pawns and a bandwidth of 20. A test spawns the mech, may change the mechanitor's bandwidth stat
 * and tick the mech, then reads the current stage of its single hediff. The Hediff property throws
 * unless exactly one hediff is present.
 */
using System.Linq;
using MaidMech;
using RimWorld;
using Verse;
using Xunit;

// Does the game's part as example/ does: defs, pawns, spawn and ticks.
public class JobTests
{
    readonly HediffCompProperties_DynamicBandwidthScaling scaling = new HediffCompProperties_DynamicBandwidthScaling();
    readonly HediffStage defStage = new HediffStage();
    readonly Pawn mechanitor = new Pawn { mechanitor = new Pawn_MechanitorTracker() };
    readonly Pawn mech;

    public JobTests()
    {
        // The def gets a stage of its own, kept as defStage, so the last test can tell it apart
        // from the stage the hediff reports.
        var hediffDef = new HediffDef { hediffClass = typeof(Hediff_DynamicBandwidth), comps = { scaling }, stages = { defStage } };
        var mechDef = new ThingDef { comps = { new CompProperties_ApplyHediffOnSpawn { hediffDef = hediffDef } } };
        mech = new Pawn { def = mechDef, overseer = mechanitor };
        SetBandwidth(20);
    }

    void SetBandwidth(float bandwidth) => mechanitor.stats[StatDefOf.MechBandwidth] = bandwidth;

    void Tick(int ticks)
    {
        for (int i = 0; i < ticks; i++)
        {
            mech.Tick();
        }
    }

    Hediff Hediff => mech.health.hediffSet.hediffs.Single();
    /// <summary>
    /// Throws unless the current stage has exactly one work speed offset.
    /// </summary>
    float WorkSpeed => Hediff.CurStage.statOffsets.Single(m => m.stat == StatDefOf.WorkSpeedGlobal).value;

    [Fact]
    public void FirstSpawnAddsHediffAtInitialSeverity()
    {
        mech.SpawnSetup(false);
        Assert.Equal(0.05f, Hediff.Severity);
    }

    [Fact]
    public void StageScalesWithBandwidth()
    {
        mech.SpawnSetup(false);
        // At the starting bandwidth of 20 the stage is expected to give +0.6 work speed and +0.4
        // moving.
        Assert.Equal(0.6f, WorkSpeed, 4);
        Assert.Equal(0.4f, Hediff.CurStage.capMods.Single(m => m.capacity == PawnCapacityDefOf.Moving).offset, 4);
    }

    [Fact]
    public void CurStageGivesDynamicStage()
    {
        mech.SpawnSetup(false);
        Assert.Same(Hediff.TryGetComp<HediffComp_DynamicBandwidthScaling>().DynamicStage, Hediff.CurStage);
    }

    [Fact]
    public void NoAddOnRespawnTwiceOrWithoutHediffDef()
    {
        mech.SpawnSetup(true);
        Assert.Empty(mech.health.hediffSet.hediffs);
        mech.SpawnSetup(false);
        mech.SpawnSetup(false);
        Assert.Single(mech.health.hediffSet.hediffs);
        var bare = new Pawn { def = new ThingDef { comps = { new CompProperties_ApplyHediffOnSpawn() } } };
        bare.SpawnSetup(false);
        Assert.Empty(bare.health.hediffSet.hediffs);
    }

    [Theory]
    [InlineData(false, true, 20f)]
    [InlineData(true, false, 20f)]
    [InlineData(true, true, 0f)]
    public void NoBandwidthLink(bool overseen, bool overseerIsMechanitor, float bandwidth)
    {
        // Each case cuts one link: no overseer, an overseer without a mechanitor tracker, or zero
        // bandwidth.
        mech.overseer = overseen ? mechanitor : null;
        mechanitor.mechanitor = overseerIsMechanitor ? mechanitor.mechanitor : null;
        SetBandwidth(bandwidth);
        mech.SpawnSetup(false);
        Assert.Equal("無頻寬連結", Hediff.CurStage.label);
        Assert.Empty(Hediff.CurStage.statOffsets);
        Assert.Empty(Hediff.CurStage.capMods);
    }

    [Fact]
    public void BandwidthChangeShowsAfterInterval()
    {
        mech.SpawnSetup(false);
        // The bandwidth drops to 5 after one tick. At a full interval of ticks since spawn, work
        // speed still shows the +0.6 of bandwidth 20, and only the next tick gives +0.15.
        Tick(1);
        SetBandwidth(5);
        Tick(scaling.updateIntervalTicks - 1);
        Assert.Equal(0.6f, WorkSpeed, 4);
        Tick(1);
        Assert.Equal(0.15f, WorkSpeed, 4);
    }

    [Fact]
    public void DeadPawnKeepsStageAndCurStageFallsBack()
    {
        mech.SpawnSetup(false);
        var stage = Hediff.CurStage;
        // Once the mech is dead, neither a bandwidth drop nor more than an interval of ticks may
        // replace the stage object.
        mech.Dead = true;
        SetBandwidth(0);
        Tick(scaling.updateIntervalTicks + 1);
        Assert.Same(stage, Hediff.CurStage);

        // A mech that is already dead when it spawns is expected to report the def's own stage.
        var deadMech = new Pawn { def = mech.def, Dead = true };
        deadMech.SpawnSetup(false);
        Assert.Same(defStage, deadMech.health.hediffSet.hediffs.Single().CurStage);
    }
}
