/*
 * Base for every storyboard element, holding its times, layer, file path and the sprite container
 * that shows it. Trigger events are grouped by trigger type and each one gets a handler object
 * that subscribes to one StoryboardController event. When that event fires and its filter matches,
 * the handler re-applies the trigger's transformations to the container. UnregisterEvents drops
 * all subscriptions, and ApplyPendingEvents registers the recorded triggers again. Elements sort
 * by start time, then by kind.
 */
using System;
using System.Collections.Generic;
using osu.GameplayElements.HitObjects;

internal abstract class StoryboardObject : IComparable<StoryboardObject>
    {
        internal int EndTime;
        internal string FilePath;
        internal osu.GameplayElements.Events.StoryLayer Layer;
        internal bool HasStarted;
        internal AnimatedSprite2 Container;
        internal int StartTime;
        public bool Persistent;
        internal ElementKind Kind;
        internal bool zoomSpriteToWidescreen;

        /// <summary>
        /// Maps each trigger type to the trigger events recorded under it; RegisterEvent adds to it
        /// and ApplyPendingEvents rebuilds it.
        /// </summary>
        internal Dictionary<SoundEffectType, List<TriggerEvent>> EventsByTrigger = new Dictionary<SoundEffectType, List<TriggerEvent>>();

        internal abstract void SetStartTime(int a);
        internal abstract void SetEndTime(int a);
        internal abstract bool TryLoad();
        internal abstract StoryboardObject Clone();

        internal virtual int Duration
        {
            get { return EndTime - StartTime; }
        }

        /// <summary>
        /// Records the trigger under its type and subscribes a new handler to the matching
        /// controller event; types outside the six in the switch are recorded but never subscribed.
        /// Container must be set before this is called.
        /// </summary>
        internal void RegisterEvent(TriggerEvent triggerEvent)
        {
            TriggerHandlers x = new TriggerHandlers();
            x.Event = triggerEvent;
            x.Owner = this;
            handlers.Add(x);
            List<TriggerEvent> list;
            if (!EventsByTrigger.TryGetValue(x.Event.TriggerType, out list))
            {
                list = new List<TriggerEvent>();
                EventsByTrigger.Add(x.Event.TriggerType, list);
            }

            list.Add(x.Event);

            Container.IsSelected = true;

            switch (x.Event.TriggerType)
            {
                case SoundEffectType.HitObjectHit:
                    StoryboardController.BeatmapLoaded += x.OnHitObjectHit;
                    break;
                case SoundEffectType.HitSoundClap:
                    StoryboardController.ReplayRequested += x.OnClap;
                    break;
                case SoundEffectType.HitSoundWhistle:
                    StoryboardController.ReplayRequested += x.OnWhistle;
                    break;
                case SoundEffectType.HitSoundFinish:
                    StoryboardController.ReplayRequested += x.OnFinish;
                    break;
                case SoundEffectType.Passing:
                    StoryboardController.PlayStarted += x.OnPassing;
                    break;
                case SoundEffectType.Failing:
                    StoryboardController.PlayPaused += x.OnFailing;
                    break;
            }
        }

        /// <summary>
        /// Every handler created by RegisterEvent, kept so UnregisterEvents can detach each of
        /// them.
        /// </summary>
        private readonly List<TriggerHandlers> handlers = new List<TriggerHandlers>();

        /// <summary>
        /// The element's triggers stop hearing the game (its storyboard is gone).
        /// </summary>
        internal void UnregisterEvents()
        {
            // Removes all six subscriptions from every handler, whatever its trigger type.
            foreach (TriggerHandlers x in handlers)
            {
                StoryboardController.BeatmapLoaded -= x.OnHitObjectHit;
                StoryboardController.ReplayRequested -= x.OnClap;
                StoryboardController.ReplayRequested -= x.OnWhistle;
                StoryboardController.ReplayRequested -= x.OnFinish;
                StoryboardController.PlayStarted -= x.OnPassing;
                StoryboardController.PlayPaused -= x.OnFailing;
            }
            handlers.Clear();
        }

        private void RemoveTriggerTransformations(SoundEffectType x)
        {
            List<TriggerEvent> events;
            if (EventsByTrigger.TryGetValue(x, out events))
            {
                foreach (var jo in events)
                    RemoveTransformations(jo);
            }
        }

        /// <summary>
        /// Takes this trigger's transformations off the container's list; the container's list must
        /// actually be a List&lt;Transformation&gt;, or the cast throws.
        /// </summary>
        private void RemoveTransformations(TriggerEvent jo)
        {
            List<Transformation> list = jo.GetTransformations();
            if (list != null)
            {
                foreach (Transformation comm in list)
                {
                    ((List<Transformation>)Container.transformations).Remove(comm);
                }
            }
        }

        internal void ApplyPendingEvents()
        {
            if (EventsByTrigger.Count <= 0)
            {
                return;
            }

            // Swapping in a fresh dictionary first lets RegisterEvent refill it while the old one
            // is iterated. Earlier handlers stay subscribed, so calling this without
            // UnregisterEvents adds a second handler per trigger.
            var old = EventsByTrigger;
            EventsByTrigger = new Dictionary<SoundEffectType, List<TriggerEvent>>();

            foreach (List<TriggerEvent> lst in old.Values)
            {
                lst.ForEach(RegisterEvent);
            }
        }

        public int CompareTo(StoryboardObject other)
        {
            var cmp = StartTime.CompareTo(other.StartTime);
            if (cmp != 0)
            {
                return cmp;
            }

            // Ties on start time fall back to the element kind's order.
            return Kind.CompareTo(other.Kind);
        }

        /// <summary>
        /// Links one trigger event to its owning element and filters the controller events before
        /// firing.
        /// </summary>
        private sealed class TriggerHandlers
        {
            public TriggerEvent Event;
            public StoryboardObject Owner;

            internal void OnHitObjectHit(HitObject hitObject)
            {
                // Only hit objects with a score value above zero fire the trigger.
                if (hitObject.ScoreValue > 0)
                {
                    Fire();
                }
            }

            internal void OnClap(HitObjectSoundType soundType)
            {
                // Sound types are bit flags, so a hit with both clap and whistle fires both kinds
                // of trigger.
                if ((soundType & HitObjectSoundType.Clap) == 0)
                {
                    return;
                }
                Fire();
            }

            internal void OnWhistle(HitObjectSoundType soundType)
            {
                if ((soundType & HitObjectSoundType.Whistle) == 0)
                {
                    return;
                }
                Fire();
            }

            internal void OnFinish(HitObjectSoundType soundType)
            {
                if ((soundType & HitObjectSoundType.Finish) == 0)
                {
                    return;
                }
                Fire();
            }

            internal void OnPassing()
            {
                // Passing and failing undo each other's transformations so only the latest
                // outcome's set remains on the container.
                Owner.RemoveTriggerTransformations(SoundEffectType.Failing);
                Fire();
            }

            internal void OnFailing()
            {
                Owner.RemoveTriggerTransformations(SoundEffectType.Passing);
                Fire();
            }

            private void Fire()
            {
                // A trigger end time of 0 means no window; otherwise it fires only when the
                // current time lies within start to end, both ends included.
                if (Event.TriggerEndTime != 0)
                {
                    int now = Clock<int>.Read(AudioEngine.CurrentTime);
                    if (now < Event.TriggerStartTime || now > Event.TriggerEndTime)
                    {
                        return;
                    }
                }
                // The old transformations are removed before being added again, so repeated firing
                // restarts the effect at the new trigger time instead of stacking copies.
                Owner.RemoveTransformations(Event);
                Event.LastTriggerTime = Clock<int>.Read(AudioEngine.CurrentTime);
                Owner.Container.AddTriggerTransformations(Event);
            }
        }
    }
