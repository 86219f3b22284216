/*
 * Carries the previous and the new server state for StateChanged, which GevServer raises only when
 * the two differ.
 */
namespace Evtetix.Cvb.GevServer
{
    using System;

    public class GevServerStateChangedEventArgs : EventArgs
    {
        public GevServerStateChangedEventArgs(GevServerState oldState, GevServerState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public GevServerState OldState { get; private set; }

        public GevServerState NewState { get; private set; }
    }
}
