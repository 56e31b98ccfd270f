// A plain stand-in of the game's API for building and running the mod here: just what src/ and
// example/ call. The game is not rebuilt; its callers do the host's part (defs, pawns, spawn, ticks).
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

// src/ names these but uses nothing in them; a namespace exists only through a type.
namespace UnityEngine { internal class Empty { } }
namespace Verse.AI { internal class Empty { } }
namespace Verse.Sound { internal class Empty { } }
namespace RimWorld.Planet { internal class Empty { } }

namespace RimWorld
{
    // The game fills these from its loaded defs; here each is one fresh def.
    public static class StatDefOf
    {
        public static StatDef MechBandwidth = new StatDef();
        public static StatDef WorkSpeedGlobal = new StatDef();
    }

    public static class PawnCapacityDefOf
    {
        public static PawnCapacityDef Moving = new PawnCapacityDef();
    }

    public class Pawn_MechanitorTracker { }
}

namespace Verse
{
    public class StatDef { }

    public class PawnCapacityDef { }

    public class HediffDef
    {
        public Type hediffClass;
        public List<HediffCompProperties> comps = new List<HediffCompProperties>();
        public List<HediffStage> stages = new List<HediffStage>();
    }

    public class ThingDef
    {
        public List<CompProperties> comps = new List<CompProperties>();
    }

    public class HediffStage
    {
        public string label;
        public List<StatModifier> statOffsets;
        public List<PawnCapacityModifier> capMods;
    }

    public class StatModifier
    {
        public StatDef stat;
        public float value;
    }

    public class PawnCapacityModifier
    {
        public PawnCapacityDef capacity;
        public float offset;
    }

    public struct DamageInfo { }

    public class Hediff
    {
        public HediffDef def;
        public Pawn pawn;
        /// <summary>
        /// Here the value is stored exactly as set; the game clamps it to the def's severity
        /// limits.
        /// </summary>
        public float Severity { get; set; }
        /// <summary>
        /// This always gives the first stage, whatever the severity; the game picks the stage that
        /// fits the current severity.
        /// </summary>
        public virtual HediffStage CurStage => def.stages.FirstOrDefault();
    }

    public class HediffWithComps : Hediff
    {
        public List<HediffComp> comps = new List<HediffComp>();

        public void InitializeComps()
        {
            foreach (var props in def.comps)
            {
                var comp = (HediffComp)Activator.CreateInstance(props.compClass);
                comp.parent = this;
                comp.props = props;
                comps.Add(comp);
            }
        }
    }

    public class HediffCompProperties
    {
        public Type compClass;
    }

    public class HediffComp
    {
        public HediffWithComps parent;
        public HediffCompProperties props;
        public Pawn Pawn => parent.pawn;

        public virtual void CompPostTick(ref float severityAdjustment) { }

        public virtual void CompPostPostAdd(DamageInfo? dinfo) { }
    }

    public static class HediffUtility
    {
        public static T TryGetComp<T>(this Hediff hediff) where T : HediffComp
            => (hediff as HediffWithComps)?.comps.OfType<T>().FirstOrDefault();
    }

    public static class HediffMaker
    {
        public static Hediff MakeHediff(HediffDef def, Pawn pawn)
        {
            var hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
            hediff.def = def;
            hediff.pawn = pawn;
            (hediff as HediffWithComps)?.InitializeComps();
            return hediff;
        }
    }

    public class CompProperties
    {
        public Type compClass;
    }

    public class ThingComp
    {
        public ThingWithComps parent;
        public CompProperties props;

        public virtual void PostSpawnSetup(bool respawningAfterLoad) { }
    }

    public class ThingWithComps
    {
        public ThingDef def;

        // Comps are made from the def as the thing spawns; the game makes a reloaded thing anew too.
        public void SpawnSetup(bool respawningAfterLoad)
        {
            foreach (var props in def.comps)
            {
                var comp = (ThingComp)Activator.CreateInstance(props.compClass);
                comp.parent = this;
                comp.props = props;
                comp.PostSpawnSetup(respawningAfterLoad);
            }
        }
    }

    public class Pawn : ThingWithComps
    {
        /// <summary>
        /// Here this is a plain flag for the caller to set; the game derives it from the pawn's
        /// health tracker.
        /// </summary>
        public bool Dead { get; set; }
        public Pawn_HealthTracker health = new Pawn_HealthTracker();
        public Pawn_MechanitorTracker mechanitor;
        // Set by the host's part: whom this pawn answers to, and its stat values.
        public Pawn overseer;
        public Dictionary<StatDef, float> stats = new Dictionary<StatDef, float>();

        public Pawn GetOverseer() => overseer;

        /// <summary>
        /// A stat the caller never set reads 0 here; the game computes it from the stat's base
        /// value and its modifiers.
        /// </summary>
        public float GetStatValue(StatDef stat) => stats.TryGetValue(stat, out var value) ? value : 0f;

        public void Tick()
        {
            foreach (var hediff in health.hediffSet.hediffs.OfType<HediffWithComps>())
            {
                float severityAdjustment = 0f;
                foreach (var comp in hediff.comps)
                {
                    comp.CompPostTick(ref severityAdjustment);
                }
                hediff.Severity += severityAdjustment;
            }
        }
    }

    public class HediffSet
    {
        public List<Hediff> hediffs = new List<Hediff>();

        public bool HasHediff(HediffDef def) => hediffs.Any(h => h.def == def);
    }

    public class Pawn_HealthTracker
    {
        public HediffSet hediffSet = new HediffSet();

        public void AddHediff(Hediff hediff)
        {
            hediffSet.hediffs.Add(hediff);
            foreach (var comp in (hediff as HediffWithComps)?.comps ?? new List<HediffComp>())
            {
                comp.CompPostPostAdd(null);
            }
        }

        // The game recalculates the pawn's stats here; this stand-in caches none.
        public void Notify_HediffChanged(Hediff hediff) { }
    }
}
