/*
 * Tests five Welremex components (a reader-writer spin lock, a thread pool, a last-used cache, a
 * TCP client and a threaded binary heap), each driven into one edge case and then checked to see
 * that it recovers or finishes. The tests share no state. The socket and heap tests run on real
 * threads and use bounded waits, so a hang shows up as a failed assert instead of a stalled run.
 */
using System.Net;
using System.Net.Sockets;
using Welremex.Collections;
using Welremex.Collections.Threadsafe;
using Welremex.Threading;
using Xunit;

namespace Game.Tests;

// Issue 26's finds in the Welremex core: locks, the thread pool, the cache and the TCP client.
public class WelremexCoreFindsTests
{
	[Fact]
	public void AWriterTimedOutByAReaderLeavesTheLockFree()
	{
		ReadWriteSpinLock rwLock = new ReadWriteSpinLock();
		rwLock.EnterReader();
		// With a reader held, the writer's attempt ends in a TimeoutException; the following lines
		// check that the failed attempt left the lock free for a later writer.
		Assert.Throws<TimeoutException>(() => rwLock.EnterWriter());
		rwLock.ExitReader();
		Assert.False(rwLock.IsLocked);
		rwLock.EnterWriter();
		rwLock.ExitWriter();
	}

	[Fact]
	public void APoolTaskThatThrowsLeavesItsWorkerRunning()
	{
		// With a single worker, the second task can run only if that same thread survives the
		// first task's exception.
		var pool = new Welremex.Threading.ThreadPool(1);
		var ran = new ManualResetEventSlim();
		pool.QueueTask(() => throw new InvalidOperationException("a failing task"));
		pool.QueueTask(ran.Set);
		Assert.True(ran.Wait(TimeSpan.FromSeconds(5)), "the task after a failing one never ran");
	}

	[Fact]
	public void ACacheOfOneKeepsTheNewestEntry()
	{
		var cache = new CacheLastUsed<int, string>(1);
		cache.Add(1, "one");
		cache.Add(2, "two");
		cache.Add(3, "three");
		// With capacity one, each Add pushes out the earlier entry, so only key 3 remains.
		Assert.False(cache.TryGet(2, out _));
		Assert.True(cache.TryGet(3, out string value));
		Assert.Equal("three", value);
	}

	[Fact]
	public void APeerClosingInAPacketEndsTheRead()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		bool failed = false;
		var client = new Welremex.Networking.TcpClient(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port, () => failed = true);
		using (System.Net.Sockets.TcpClient peer = listener.AcceptTcpClient())
		{
			// A 100-byte packet of which 10 bytes are sent before the peer closes.
			peer.GetStream().Write(BitConverter.GetBytes(100));
			// The length prefix promised 100 bytes, but only these 10 follow before the using
			// block closes the peer.
			peer.GetStream().Write(new byte[10]);
		}
		listener.Stop();
		// As NetworkLocal's thread reads: once a packet is waiting.
		for (int i = 0; i < 500 && !client.PacketWaiting; i++)
			Thread.Sleep(10);
		// The read runs on its own task, so a read that stays blocked fails the five-second wait
		// instead of hanging the test run.
		Task<bool> read = Task.Run(() => client.TryReadPacket(out _));
		Assert.True(read.Wait(TimeSpan.FromSeconds(5)), "the read still waits for a closed peer");
		Assert.False(read.Result);
		Assert.True(failed);
	}

	[Fact]
	public void TwoHeapsRecalculatedIntoEachOtherAtOnceBothFinish()
	{
		var a = new ThreadedBinaryHeap<double, int>(64, (x, y) => x <= y);
		var b = new ThreadedBinaryHeap<double, int>(64, (x, y) => x <= y);
		for (int i = 0; i < 32; i++)
		{
			a.Add(i, i);
			b.Add(i, i);
		}
		Exception failure = null;
		var start = new Barrier(2);
		Thread Move(ThreadedBinaryHeap<double, int> from, ThreadedBinaryHeap<double, int> to)
		{
			var thread = new Thread(() =>
			{
				try
				{
					start.SignalAndWait();
					// The two threads move entries in opposite directions at the same time, and
					// the first exception recorded ends both loops early.
					for (int i = 0; i < 100000 && failure == null; i++)
						from.RecalculateTo(to, v => v);
				}
				catch (Exception e)
				{
					failure = e;
				}
			});
			thread.IsBackground = true;
			thread.Start();
			return thread;
		}
		Thread there = Move(a, b), back = Move(b, a);
		Assert.True(there.Join(TimeSpan.FromSeconds(30)) && back.Join(TimeSpan.FromSeconds(30)), "the recalculations hang");
		Assert.Null(failure);
		// Each heap started with 32 entries, so all 64 must still be present however the moves
		// interleave.
		Assert.Equal(64, a.Count + b.Count);
	}
}
