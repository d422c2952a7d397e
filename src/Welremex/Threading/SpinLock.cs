/*
 * Provides a non-reentrant mutual-exclusion lock whose state is 0 when free and 1 when held, taken
 * with a compare-exchange and released by a plain write. Contended callers spin, then sleep, and
 * throw TimeoutException when the budget runs out. The struct must live in a field and be called
 * in place, since a copy carries its own state.
 */
using System;
using System.Threading;

namespace Welremex.Threading
{
    public struct SpinLock
    {
        #region Constants

        private const int
            SpinsPerWait = 250,
            SpinsThreshold = 2000,
            SpinsMaximum = 50000;

        private const int
            StateUnlocked = 0x00;

        #endregion

        #region Fields/Properties

        private static readonly bool IsMultiProcessor = Environment.ProcessorCount > 1;
        
        private int state;

        public bool IsLocked
        {
            get { return state != StateUnlocked; }
        }

        #endregion

        public void Enter()
        {
            Thread.BeginCriticalRegion();
            if (Interlocked.CompareExchange(ref state, 1, StateUnlocked) != StateUnlocked)
            {
                EnterSpin(1);
            }
        }

        public void Exit()
        {
            // Only checks that the lock is held, not which thread holds it.
            if (state != 1)
                throw new InvalidOperationException("Lock not taken: cant exit");
            state = StateUnlocked;
            Thread.EndCriticalRegion();
        }

        private void EnterSpin(int desiredState)
        {
            int spincount = SpinsPerWait;

            while (Interlocked.CompareExchange(ref state, desiredState, StateUnlocked) != StateUnlocked)
            {
                // Spincount runs 250, 500 and so on, so seven waits spin on a multiprocessor
                // machine and the rest sleep 1 ms; the 200th wait pushes it past 50000.
                if (spincount < SpinsThreshold & IsMultiProcessor)
                {
                    Thread.SpinWait(spincount);
                }
                else
                {
                    Thread.Sleep(1);
                }

                spincount += SpinsPerWait;

                if (spincount > SpinsMaximum)
                {
                    Thread.EndCriticalRegion();
                    throw new TimeoutException("Locking took more then 50000 spinCount");
                }
            }
        }
    }
}
