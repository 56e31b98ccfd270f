/*
 * Adds a configured status effect to a pawn on its first spawn, then makes that effect scale with
 * the overseer's bandwidth. The scaling component reads the overseer's mechanitor bandwidth and
 * builds a new stage whose global work speed and moving capacity offsets are proportional to it.
 * It caches that stage, and the hediff class returns it in place of its defined stages. The stage
 * is computed once when the effect is added and again every configured number of ticks.
 */
using System.Collections.Generic;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.Sound;
using RimWorld;
using RimWorld.Planet;

namespace MaidMech
{
    // -----------------------------------------------------------------------
    // 1. 基礎 Hediff 類別 (提供動態外觀支援)
    // -----------------------------------------------------------------------
    public class Hediff_DynamicBandwidth : HediffWithComps
    {
        public override HediffStage CurStage
        {
            get
            {
                // Falls back to the def's stage when the component is missing or has not computed
                // a stage yet.
                var comp = this.TryGetComp<HediffComp_DynamicBandwidthScaling>();
                if (comp != null && comp.DynamicStage != null)
                {
                    return comp.DynamicStage;
                }
                return base.CurStage;
            }
        }
    }

    // -----------------------------------------------------------------------
    // 2. 核心數學計算組件
    // -----------------------------------------------------------------------
    public class HediffCompProperties_DynamicBandwidthScaling : HediffCompProperties
    {
        /// <summary>
        /// Each bandwidth point adds this much moving capacity, so bandwidth 20 gives +0.4.
        /// </summary>
        public float moveSpeedPerBandwidth = 0.02f; 
        /// <summary>
        /// Each bandwidth point adds this much global work speed, so bandwidth 20 gives +0.6.
        /// </summary>
        public float workSpeedPerBandwidth = 0.03f; 
        public int updateIntervalTicks = 60; 

        public HediffCompProperties_DynamicBandwidthScaling()
        {
            compClass = typeof(HediffComp_DynamicBandwidthScaling);
        }
    }

    public class HediffComp_DynamicBandwidthScaling : HediffComp
    {
        public HediffCompProperties_DynamicBandwidthScaling Props => (HediffCompProperties_DynamicBandwidthScaling)props;
        public HediffStage DynamicStage { get; private set; }

        public override void CompPostTick(ref float severityAdjustment)
        {
            base.CompPostTick(ref severityAdjustment);
            ticksUntilUpdate--;
            if (ticksUntilUpdate <= 0)
            {
                // The counter is reset before recalculating, so a value of zero or less makes the
                // stage rebuild on every tick.
                ticksUntilUpdate = Props.updateIntervalTicks;
                RecalculateDynamicModifiers();
            }
        }

        public void RecalculateDynamicModifiers()
        {
            Pawn pawn = Pawn;
            if (pawn == null || pawn.Dead) return;

            // With no overseer, or an overseer who is not a mechanitor, bandwidth stays 0 and the
            // effect gives nothing.
            Pawn overseer = pawn.GetOverseer(); 
            float currentBandwidth = 0f;
            
            if (overseer != null && overseer.mechanitor != null)
            {
                currentBandwidth = overseer.GetStatValue(StatDefOf.MechBandwidth);
            }

            // A fresh stage is built each time and swapped in whole, rather than editing the
            // cached one.
            var newStage = new HediffStage();
            newStage.label = "頻寬同步中";
            newStage.statOffsets = new List<StatModifier>();
            newStage.capMods = new List<PawnCapacityModifier>();

            // With zero or negative bandwidth, only the label changes and both modifier lists stay
            // empty.
            if (currentBandwidth <= 0)
            {
                newStage.label = "無頻寬連結";
                DynamicStage = newStage;
                // This tells the health system the stage has changed, so its values are
                // recalculated.
                pawn.health.Notify_HediffChanged(parent);
                return;
            }

            // 計算數值
            float workOffset = currentBandwidth * Props.workSpeedPerBandwidth;
            newStage.statOffsets.Add(new StatModifier { stat = StatDefOf.WorkSpeedGlobal, value = workOffset });

            float moveOffset = currentBandwidth * Props.moveSpeedPerBandwidth;
            newStage.capMods.Add(new PawnCapacityModifier { capacity = PawnCapacityDefOf.Moving, offset = moveOffset });

            DynamicStage = newStage;
            pawn.health.Notify_HediffChanged(parent);
        }

        public override void CompPostPostAdd(DamageInfo? dinfo)
        {
            base.CompPostPostAdd(dinfo);
            // Computing here gives the effect a stage right away, before its first tick.
            RecalculateDynamicModifiers();
        }

        /// <summary>
        /// Because this starts at 0, the first tick after the effect is added triggers another
        /// recalculation.
        /// </summary>
        private int ticksUntilUpdate = 0;
    }

    // -----------------------------------------------------------------------
    // 3. 生成時賦予 Hediff 的核心組件 (Comp_ApplyHediffOnSpawn)
    // -----------------------------------------------------------------------
    public class CompProperties_ApplyHediffOnSpawn : CompProperties
    {
        public HediffDef hediffDef;
        public float initialSeverity = 0.05f;

        public CompProperties_ApplyHediffOnSpawn()
        {
            compClass = typeof(Comp_ApplyHediffOnSpawn);
        }
    }

    public class Comp_ApplyHediffOnSpawn : ThingComp
    {
        public CompProperties_ApplyHediffOnSpawn Props => (CompProperties_ApplyHediffOnSpawn)props;

        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            base.PostSpawnSetup(respawningAfterLoad);
            // On reload, this returns early and skips adding the effect.
            if (respawningAfterLoad) return;

            if (parent is Pawn pawn && Props.hediffDef != null)
            {
                // This check skips the add when the pawn already has the effect, so it is never
                // added twice.
                if (!pawn.health.hediffSet.HasHediff(Props.hediffDef))
                {
                    Hediff hediff = HediffMaker.MakeHediff(Props.hediffDef, pawn);
                    hediff.Severity = Props.initialSeverity;
                    pawn.health.AddHediff(hediff);
                }
            }
        }
    }
}
