// Does the game's part on the stand-in in stubs/ (defs, pawns, spawn, ticks); see README.md.
using System;
using System.Linq;
using MaidMech;
using RimWorld;
using Verse;

var scaling = new HediffCompProperties_DynamicBandwidthScaling();
var hediffDef = new HediffDef { hediffClass = typeof(Hediff_DynamicBandwidth), comps = { scaling } };
var mechDef = new ThingDef { comps = { new CompProperties_ApplyHediffOnSpawn { hediffDef = hediffDef } } };
var mechanitor = new Pawn { mechanitor = new Pawn_MechanitorTracker() };
var mech = new Pawn { def = mechDef, overseer = mechanitor };

// The first argument is the bandwidth the mech spawns with; each later argument is set in turn by
// the loop below.
mechanitor.stats[StatDefOf.MechBandwidth] = float.Parse(args[0]);
mech.SpawnSetup(false);
// Single throws unless spawning added exactly one hediff.
var hediff = mech.health.hediffSet.hediffs.Single();
Print();
foreach (var bandwidth in args.Skip(1))
{
    mechanitor.stats[StatDefOf.MechBandwidth] = float.Parse(bandwidth);
    // A full update interval of ticks runs before each print, so the stage can take up the new
    // bandwidth.
    for (int i = 0; i < scaling.updateIntervalTicks; i++)
    {
        mech.Tick();
    }
    Print();
}

void Print()
{
    // Every stat offset is printed as work speed and every capacity modifier as moving, whichever
    // stat or capacity it names.
    var stage = hediff.CurStage;
    Console.WriteLine($"severity {hediff.Severity}, {stage.label}"
        + string.Concat(stage.statOffsets.Select(m => $", work speed {m.value:+0.##}"))
        + string.Concat(stage.capMods.Select(m => $", moving {m.offset:+0.##}")));
}
