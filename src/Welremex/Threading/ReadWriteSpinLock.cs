/*
 * Guards shared data with a reader-writer lock kept in one int, whose low 30 bits count readers
 * while WriterBit marks a writer. Readers join by atomically incrementing the count while no
 * writer bit is set. A writer first claims the bit, which blocks new readers, then waits until the
 * count drains to zero. Each acquire spins briefly, then sleeps, and throws TimeoutException when
 * its budget runs out. Each Enter must be matched by the same kind of Exit on the same thread, and
 * the struct must be used in place, because a copy has its own state.
 */
using System;
using System.Threading;

namespace Welremex.Threading
{
    public struct ReadWriteSpinLock
    {
        #region Constants

        private const int 
            SpinsPerWait       = 25,
            SpinsThreshold     = 2000,
            SpinsMaximum       = 50000;

        private const int 
            StateUnlocked      = 0x00,
            ReaderCountMask    = 0x3FFFFFFF,
            WriterBit          = 0x40000000;

        #endregion

        #region Fields/Properties

        private static readonly bool IsMultiProcessor = Environment.ProcessorCount > 1;
        private int state;

        public bool IsLockedReader
        {
            get { return state > StateUnlocked && state < WriterBit; }
        }
        public bool IsLockedWriter
        {
            // True from the moment a writer claims the bit, including while it still waits for
            // readers to leave.
            get { return state >= WriterBit; }
        }
        public bool IsLocked
        {
            get { return state != StateUnlocked; }
        }

        #endregion

        public void EnterReader()
        {
            Thread.BeginCriticalRegion();
            int initialState = state;
            // Fast path of one compare-exchange; if a writer holds the bit, or another reader
            // changed the count in between, the spinning path retries.
            if (initialState < WriterBit && Interlocked.CompareExchange(ref state, initialState + 1, initialState) == initialState)
                return;

            EnterReaderSpinning();
        }

        private void EnterReaderSpinning()
        {
            int spinCount = 0;

            while (true)
            {
                int initialState = state;
                if (initialState < WriterBit)
                {
                    if (Interlocked.CompareExchange(ref state, initialState + 1, initialState) == initialState)
                        return;
                }
                else
                {
                    spinCount += SpinsPerWait;
                    SpinWait(spinCount);

                    if (spinCount > SpinsMaximum)
                    {
                        Thread.EndCriticalRegion();
                        throw new TimeoutException("Locking took too long; probably deadlocking!");
                    }
                }
            }
        }

        public void ExitReader()
        {
            int initialState;
            do
            {
                // Retries because other readers, or a writer setting its bit, can change state
                // between the read and the exchange; the writer bit survives the decrement.
                initialState = state;
            } while (Interlocked.CompareExchange(ref state, initialState - 1, initialState) != initialState);
            Thread.EndCriticalRegion();
        }

        public void EnterWriter()
        {
            Thread.BeginCriticalRegion();

            int spinCount = 0;
            int initialState = state;

            // Claiming the bit leaves the reader count in place, so the loop below waits until
            // that count reaches zero and state equals WriterBit exactly.
            if (initialState >= WriterBit || Interlocked.CompareExchange(ref state, initialState | WriterBit, initialState) != initialState)
            {
                EnterWriterLoop();
            }

            while (state != WriterBit)
            {
                spinCount += SpinsPerWait;
                SpinWait(spinCount);

                if (spinCount > SpinsMaximum)
                {
                    // Gives the writer bit back, so readers and writers can take the lock again.
                    Interlocked.Add(ref state, -WriterBit);
                    Thread.EndCriticalRegion();
                    throw new TimeoutException("Waiting for readers took too long; probably deadlocking!");
                }
            }
        }

        private void EnterWriterLoop()
        {
            int initialState = state;
            int spinCount = 0;

            while (initialState >= WriterBit || Interlocked.CompareExchange(ref state, initialState | WriterBit, initialState) != initialState)
            {
                spinCount += SpinsPerWait;
                SpinWait(spinCount);
                initialState = state;

                if (spinCount > SpinsMaximum)
                {
                    Thread.EndCriticalRegion();
                    throw new TimeoutException("Locking took too long; probably deadlocking!");
                }
            }
        }

        public void ExitWriter()
        {
            int initialState = state;
            // Writes zero outright, which clears the writer bit and any count in one step.
            while (Interlocked.CompareExchange(ref state, StateUnlocked, initialState) != initialState) { }
            Thread.EndCriticalRegion();
        }

        private static void SpinWait(int spinCount)
        {
            // With a step of 25, the first 79 waits spin on a multiprocessor machine and the rest
            // sleep 1 ms; the timeout trips after the 2001st wait, so roughly 1900 sleeps.
            if (spinCount < SpinsThreshold & IsMultiProcessor)
            {
                Thread.SpinWait(spinCount);
            }
            else
            {
                Thread.Sleep(1);
            }
        }
    }
}
