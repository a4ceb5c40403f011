/*
 * Keeps a per-vessel index of weekly track files in an IFileStore, plus a JSON snapshot of that
 * index, and fills it from FleetApiClient in Live mode. Each public update first rereads the
 * snapshot, then syncs the vessel list, then fetches fixes vessel by vessel. AddFixesToCache
 * splits fixes into Sunday-based weeks, merges each week into its own file, updates that week's
 * index entry and the last serial, and rewrites the snapshot. In CachedOnly mode the update
 * methods only reload and raise events. VesselUpdated and CacheRefreshed tell listeners that data
 * changed or was reloaded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GaldaNia.Web.APIData;
using Newtonsoft.Json;

namespace Routing
{
	class VesselFixCache
	{
		/// <summary>
		/// Live fetches from the tracking client; CachedOnly never uses it and only replays what
		/// the snapshot holds.
		/// </summary>
		public enum UpdateMode
		{
			Live,
			CachedOnly
		}
		/// <summary>
		/// Keyed by VesselID; ReadDataFromArchive swaps in a new dictionary built from the snapshot
		/// at the start of every update call.
		/// </summary>
		Dictionary<int, VesselState2> mArchiveCache;
		IFileStore mArchiveDataLoader;
		FleetApiClient mTrackingDataLoader;

		/// <summary>
		/// Holds the whole index; WriteVesselsToArchive rewrites it after each change.
		/// </summary>
		string ArchiveCacheFile { get { return "archivecache/cachebase.zip"; } }

		public event EventHandler<VesselInfo> VesselUpdated;
		public event EventHandler CacheRefreshed;

		public UpdateMode Mode { get; private set; }

		public VesselFixCache(FleetApiClient dl, string cachepath) : this(new DiskFileStore(cachepath), dl) { }
		public VesselFixCache(string archiveDir) : this(new DiskFileStore(archiveDir)) { }

		/// <summary>
		/// Reads the snapshot at once so the index is usable before the first update.
		/// </summary>
		public VesselFixCache(IFileStore adl, FleetApiClient dl)
		{
			mArchiveDataLoader = adl;
			mTrackingDataLoader = dl;
			mArchiveCache = new Dictionary<int, VesselState2>();
			ReadDataFromArchive();
			Mode = UpdateMode.Live;
		}

		/// <summary>
		/// Has no tracking client, so only cached data can be served.
		/// </summary>
		public VesselFixCache(IFileStore adl)
		{
			mArchiveDataLoader = adl;
			mArchiveCache = new Dictionary<int, VesselState2>();
			ReadDataFromArchive();
			Mode = UpdateMode.CachedOnly;
		}

		/// <summary>
		/// Static, so snapshot writes from every instance in the process are serialized, not just
		/// this instance's.
		/// </summary>
		static object LoadLocker = new object();

		/// <summary>
		/// Returns true when the vessel list changed or any vessel got at least one fix; each
		/// per-vessel count is only tested against zero. Cancellation is checked between vessels,
		/// so the vessel in progress finishes its file writes. A failed list fetch here raises no
		/// VesselUpdated events.
		/// </summary>
		public async Task<bool> UpdateAsync(CancellationToken ct)
		{
			ReadDataFromArchive();
			if (Mode == UpdateMode.CachedOnly)
			{
				CacheRefreshed?.Invoke(this, EventArgs.Empty);
				NotifyAllVessels();
				return false;
			}
			bool reloadNeeded = false;
			var ListedVessels = await mTrackingDataLoader.GetVesselsAsync(ct);
			if (UpdateVesselListFromServer(ListedVessels))
				reloadNeeded = true;
			foreach(var Vessel in ListedVessels)
			{
				ct.ThrowIfCancellationRequested();
				var success = await UpdateTrackingDataForVesselAsync(Vessel, ct);
				if (success != 0)
					reloadNeeded = true;
			}
			return reloadNeeded;
		}

		/// <summary>
		/// Same flow as UpdateAsync for the weeks covering from..to, but the list is fetched
		/// through GetVesselListAsync, so a failed fetch still replays cached vessels.
		/// </summary>
		public async Task<bool> UpdateRangeAsync(DateTime from, DateTime to, CancellationToken ct)
		{
			ReadDataFromArchive();
			if (Mode == UpdateMode.CachedOnly)
			{
				CacheRefreshed?.Invoke(this, EventArgs.Empty);
				NotifyAllVessels();
				return false;
			}
			var ListedVessels = await GetVesselListAsync(ct);
			var reloadNeeded = false;
			if (UpdateVesselListFromServer(ListedVessels))
				reloadNeeded = true;
			foreach (var Vessel in ListedVessels)
			{
				ct.ThrowIfCancellationRequested();
				var success = await UpdateTrackingDataForVesselAsync(Vessel, from, to, ct);
				if (success != 0)
					reloadNeeded = true;
			}
			return reloadNeeded;
		}

		void NotifyAllVessels()
		{
			foreach (var vessel in GetVessels())
				VesselUpdated?.Invoke(this, vessel);
		}

		/// <summary>
		/// Syncs the full list first, then throws ArgumentException if VesselID is not among the
		/// server's vessels; a list change alone does not make the result true.
		/// </summary>
		public async Task<bool> UpdateVesselAsync(int VesselID, DateTime FromTime, DateTime ToTime, CancellationToken ct)
		{
			ReadDataFromArchive();
			if (Mode == UpdateMode.CachedOnly)
			{
				CacheRefreshed?.Invoke(this, EventArgs.Empty);
				if (mArchiveCache.TryGetValue(VesselID, out VesselState2 cached))
					VesselUpdated?.Invoke(this, cached.Vessel);
				return false;
			}
			var VesselData = await GetVesselListAsync(ct);
			UpdateVesselListFromServer(VesselData);
			VesselInfo Vessel = VesselData.FirstOrDefault(x => x.VesselID == VesselID);
			if (Vessel == null)
				throw new ArgumentException($"No vessel container with ID {VesselID} found!");
			return await UpdateTrackingDataForVesselAsync(Vessel, FromTime, ToTime, ct) != 0;
		}

		public async Task<bool> MergeVesselsAsync(IEnumerable<VesselInfo> vessels)
		{
			return UpdateVesselListFromServer(vessels);
		}

		/// <summary>
		/// Throws ArgumentException for a vessel that is not indexed. The first and last fixes in
		/// the given order set the range, from the Sunday of the first fix's week to the last fix's
		/// time, so fixes outside it are not written. The count returned is of fixes given.
		/// </summary>
		public async Task<int> StoreFixesAsync(int vesselID, IEnumerable<Fix> fixes)
		{
			ReadDataFromArchive();
			if (!mArchiveCache.TryGetValue(vesselID, out VesselState2 vcontainer))
				throw new ArgumentException(string.Format(ResourceStrings.GetString(469470), vesselID));
			var fixList = fixes.ToList();
			if (fixList.Any())
				AddFixesToCache(vcontainer.Vessel, fixList.ToList(), TrimDateToStart(fixList.First().Time), fixList.Last().Time);
			VesselUpdated?.Invoke(this, vcontainer.Vessel);
			return fixList.Count;
		}

		public IEnumerable<VesselInfo> GetVessels()
        {
			return from v in mArchiveCache select v.Value.Vessel;
        }

		/// <summary>
		/// The file overlap test is strict while fixes are filtered inclusively; a missing file
		/// yields nothing, and ToList reads every file before returning.
		/// </summary>
		public IEnumerable<Fix> GetCachedFixes(int vesselID, DateTime fromTime, DateTime toTime)
		{
			if (!mArchiveCache.TryGetValue(vesselID, out VesselState2 vcontainer))
				return Enumerable.Empty<Fix>();
			return (from file in vcontainer.Files
					 where file.FromDate < toTime && fromTime < file.ToDate
					 from fix in ReadFile(vesselID, file.FileName)?.Fixes ?? Enumerable.Empty<Fix>()
					 where fix.Time >= fromTime && fix.Time <= toTime
					 select fix).ToList();

		}

		/// <summary>
		/// 0 for an unknown vessel, which UpdateTrackingDataForVesselAsync treats as having no
		/// serial, so it fetches by time instead.
		/// </summary>
		public int GetLastFixSerial(int VesselID)
		{
			if (mArchiveCache.ContainsKey(VesselID))
				return mArchiveCache[VesselID].LastFixSerial;
			else
				return 0;
		}

		public DateTime? GetLastFixTime(int VesselID)
		{
			if (mArchiveCache.ContainsKey(VesselID))
				return mArchiveCache[VesselID].LastFixTime;
			return null;
		}

		public async Task RefreshSourceAsync()
		{
			await mTrackingDataLoader.EnsureAuthenticatedAsync();
		}

		/// <summary>
		/// Only additions and removals count as changes. A vessel absent from VesselResults loses
		/// its weekly files and its index entry. The snapshot is written and CacheRefreshed raised
		/// once, only when something changed.
		/// </summary>
		bool UpdateVesselListFromServer(IEnumerable<VesselInfo> VesselResults)
		{
			var changed = false;
			// ToList copies the vessels so entries can be removed from mArchiveCache during the
			// loop.
			foreach (var RemoveVessel in GetVessels().ToList())
            {
				if (!VesselResults.Any(x => x.VesselID == RemoveVessel.VesselID))
                {
					foreach (var file in mArchiveCache[RemoveVessel.VesselID].Files)
					{
						mArchiveDataLoader.Delete(file.FileName);
					}
					var res = mArchiveCache.Remove(RemoveVessel.VesselID);
					changed = true;
				}
            }
			foreach (var Vessel in VesselResults)
			{
				if (AddOrUpdateVesselInCache(Vessel))
					changed = true;
			}
			if (changed)
			{
				WriteVesselsToArchive();
				CacheRefreshed?.Invoke(this, EventArgs.Empty);
			}
			return changed;
		}

		/// <summary>
		/// Only adds; an indexed vessel keeps its stored VesselInfo even if the server's copy
		/// differs.
		/// </summary>
		bool AddOrUpdateVesselInCache(VesselInfo Vessel)
		{
			var AnyChanges = false;
			VesselState2 vcontainer;
			if (!mArchiveCache.TryGetValue(Vessel.VesselID, out vcontainer))
			{
				vcontainer = new VesselState2() { Vessel = Vessel };
				mArchiveCache.Add(Vessel.VesselID, vcontainer);
				AnyChanges = true;
			}
			return AnyChanges;
		}

		/// <summary>
		/// archiveDate is the Sunday of the week holding the moment three days ago; on a Tuesday
		/// that moment is the previous Saturday, so the previous week's Sunday is used. With no
		/// serial, or a last fix no later than archiveDate, everything since archiveDate is
		/// fetched, otherwise only fixes after LastFixSerial. Fixes older than archiveDate fail
		/// AddFixesToCache's first-week filter and are not written.
		/// </summary>
		async Task<int> UpdateTrackingDataForVesselAsync(VesselInfo Vessel, CancellationToken ct)
		{
			if (!mArchiveCache.TryGetValue(Vessel.VesselID, out VesselState2 vcontainer))
			{
				vcontainer = new VesselState2()
				{
					Vessel = Vessel
				};
				mArchiveCache.Add(Vessel.VesselID, vcontainer);
			}

			var fixes = new List<Fix>();
			var now = DateTime.UtcNow;
			var archiveDate = TrimDateToStart(now.AddDays(-3));
			if (vcontainer.LastFixSerial == 0 || !(vcontainer.LastFixTime.GetValueOrDefault(DateTime.MinValue) > archiveDate))
			{
				fixes = (await mTrackingDataLoader.GetFixes(Vessel.VesselID, archiveDate, null, ct)).ToList();
			}
			else
			{
				fixes = (await mTrackingDataLoader.GetFixes(Vessel.VesselID, vcontainer.LastFixSerial, ct)).ToList();
			}
			if (fixes.Any())
				AddFixesToCache(Vessel, fixes, archiveDate, DateTime.UtcNow);
			VesselUpdated?.Invoke(this, Vessel);
			return fixes.Count;
		}

		/// <summary>
		/// Widens the range to whole weeks: FromTime goes back to its Sunday, ToTime to its week's
		/// Saturday 23:59:59, then ToTime is capped at now. A range starting in the future returns
		/// 0 and raises no event.
		/// </summary>
		async Task<int> UpdateTrackingDataForVesselAsync(VesselInfo Vessel, DateTime FromTime, DateTime ToTime, CancellationToken ct)
		{
			if (!mArchiveCache.TryGetValue(Vessel.VesselID, out VesselState2 vcontainer))
			{
				vcontainer = new VesselState2()
				{
					Vessel = Vessel
				};
				mArchiveCache.Add(Vessel.VesselID, vcontainer);
			}

			var now = DateTime.UtcNow;
			FromTime = TrimDateToStart(FromTime);
			ToTime = TrimDateToStart(ToTime).AddDays(7).AddSeconds(-1);
			if (FromTime > now)
				return 0;
			if (ToTime > now)
				ToTime = now;

			var fixes = new List<Fix>();
			var files = vcontainer.Files.Where(x => x.FileDate <= ToTime && FromTime <= x.ToDate).ToList();
			// Counts whole weeks only: a one-week span is about 6.99998 days and gives 0, two
			// weeks give 1, so the range's last week gets no placeholder here.
			var weeks = (int)((ToTime - FromTime).TotalDays / 7);
			// Each listed week with no index entry gets a local placeholder marked Incomplete;
			// placeholders are not added to vcontainer.Files.
			foreach (var week in Enumerable.Range(0, weeks).Select(i => FromTime.AddDays(i * 7)).Where(w => !files.Any(f => f.FileDate == w)))
			{
				files.Add(new CachedFile2() { FileDate = week, FromDate = week, ToDate = week, Incomplete = true });
			}
			files = files.OrderBy(x => x.FileDate).ToList();

			var nextFrom = FromTime;
			if (files.Any())
			{
				// Only weeks that have ended are refetched whole. A fetched week's index entry is
				// dropped so AddFixesToCache records it afresh, while its existing file is still
				// loaded and merged into.
				foreach (var file in files.Where(x => x.Incomplete).ToList())
				{
					ct.ThrowIfCancellationRequested();
					if (file.FileDate.AddDays(7) <= now)
					{
						var weekFixes = await mTrackingDataLoader.GetFixes(Vessel.VesselID, file.FileDate, file.FileDate.AddDays(7), ct);
						if (weekFixes.Any())
						{
							fixes.AddRange(weekFixes);
							vcontainer.Files.RemoveAll(x => x.FileDate == file.FileDate);
						}
					}
				}
				// Everything after the last listed week, up to ToTime, comes in one call; with no
				// files the whole range does.
				nextFrom = files.Last().FileDate.AddDays(7);
			}
			if (nextFrom < ToTime)
			{
				fixes.AddRange(await mTrackingDataLoader.GetFixes(Vessel.VesselID, nextFrom, ToTime, ct));
			}
			if (fixes.Any())
				AddFixesToCache(Vessel, fixes, FromTime, ToTime);
			VesselUpdated?.Invoke(this, Vessel);
			return fixes.Count;
		}

		/// <summary>
		/// Needs the vessel indexed, since the indexer throws otherwise, and fixes non-empty, since
		/// Last() is taken. Each week's fixes go into that week's file, created or merged, and its
		/// entry gets FromDate, ToDate and Incomplete. A week with no fixes in range leaves its
		/// entry untouched.
		/// </summary>
		void AddFixesToCache(VesselInfo vessel, List<Fix> fixes, DateTime fromTime, DateTime toTime)
		{
			var vcontainer = mArchiveCache[vessel.VesselID];
			var startDate = TrimDateToStart(fromTime);
			CachedFile2 fileInfo = vcontainer.Files.FirstOrDefault(x => x.FileDate == startDate);
			bool incomplete = false;
			// A start after the week's Sunday, such as Wednesday noon, means the first week holds
			// only part of its span.
			if (startDate < fromTime)
				incomplete = true;

			while (fromTime <= toTime)
			{
				// The upper bound excludes the week's last second, and the next week starts at the
				// following Sunday, so a fix stamped exactly Saturday 23:59:59 lands in neither
				// week.
				var weekFixes = fixes.Where(x => x.Time >= fromTime && x.Time < startDate.AddDays(7).AddSeconds(-1)).ToList();
				if (weekFixes.Any())
				{
					// The vessel ID folder plus the Sunday formatted with a resource format and
					// suffix; an existing entry's stored name wins.
					var fileName = Path.Combine(vessel.VesselID.ToString(), startDate.ToString(ResourceStrings.GetString(2829), CultureInfo.InvariantCulture) + ResourceStrings.GetString(384566));
					if (fileInfo != null)
					{
						fileName = fileInfo.FileName;
						fileInfo.FromDate = fromTime;
					}
					else
					{
						fileInfo = new CachedFile2() { FileName = fileName, FileDate = startDate, FromDate = fromTime };
						vcontainer.Files.Add(fileInfo);
					}

					TrackDocument filedata;
					if (mArchiveDataLoader.Exists(fileName))
					{
						using (var f2 = mArchiveDataLoader.OpenRead(fileName))
							filedata = TrackDocument.Load(f2);
					}
					else
						filedata = new TrackDocument(fromTime);

					var weekEnd = toTime;
					var lastSecond = startDate.AddDays(7).AddSeconds(-1);
					// A toTime inside the week, such as now, marks the week Incomplete.
					if (weekEnd >= lastSecond)
						weekEnd = lastSecond;
					else
						incomplete = true;
					filedata.MergeFixes(vessel, weekFixes, fromTime, weekEnd);
					using (var f1 = mArchiveDataLoader.OpenWrite(fileName))
						filedata.Save(f1);

					fileInfo.ToDate = weekEnd;
					fileInfo.Incomplete = incomplete;
					// Later weeks start at their Sunday, so they begin complete.
					incomplete = false;
				}
				startDate = startDate.AddDays(7);
				fromTime = startDate;
				fileInfo = vcontainer.Files.FirstOrDefault(x => x.FileDate == fromTime);
			}

			vcontainer.Files = vcontainer.Files.OrderBy(x => x.FileDate).ToList();
			// Serial order, not time order, picks the new high-water mark, and it only moves
			// forward.
			var latest = fixes.OrderBy(x => x.Serial).Last();
			if (latest.Serial > vcontainer.LastFixSerial)
			{
				vcontainer.LastFixSerial = latest.Serial;
				vcontainer.LastFixTime = latest.Time;
			}
			WriteVesselsToArchive();
		}

		string MakeFilename(int vesselID) => $"archivecache/{vesselID}.zip";

		/// <summary>
		/// Returns null for a file missing from the store; GetCachedFixes maps that to no fixes.
		/// </summary>
		TrackDocument ReadFile(int vesselID, string fileName)
		{
			if (!mArchiveDataLoader.Exists(fileName))
				return null;
			using (var stream = mArchiveDataLoader.OpenRead(fileName))
			{
				return TrackDocument.Load(stream);
			}
		}

		/// <summary>
		/// A missing or empty snapshot leaves the current dictionary in place.
		/// </summary>
		void ReadDataFromArchive()
		{
			if (mArchiveDataLoader.Exists(ArchiveCacheFile))
			{
				using (var stream = mArchiveDataLoader.OpenRead(ArchiveCacheFile))
				{
					if (stream.Length == 0)
						return;
					ReadDataFromArchive(stream);
				}
			}
		}

		/// <summary>
		/// Replaces the whole dictionary; duplicate VesselIDs in the snapshot make ToDictionary
		/// throw.
		/// </summary>
		void ReadDataFromArchive(Stream stream)
		{
			var vessels = JsonStreamExtensions.ReadJson<FleetSnapshot>(stream);
			mArchiveCache = vessels.Entries.ToDictionary(x => x.Vessel.VesselID);
		}

		void WriteVesselsToArchive()
		{
			lock (LoadLocker)
			{
				var stream = mArchiveDataLoader.OpenWrite(ArchiveCacheFile);
				try
				{
					JsonStreamExtensions.WriteJson(new FleetSnapshot { LastUpdated = DateTimeOffset.UtcNow, Entries = mArchiveCache.Values.ToList() }, stream);
				}
				finally
				{
					if (stream != null)
						stream.Dispose();
				}
			}
		}

		/// <summary>
		/// Moves back to Sunday 00:00 of the same week, e.g. Wednesday 15:00 goes back three days
		/// to Sunday midnight; a Sunday only loses its time of day.
		/// </summary>
		DateTime TrimDateToStart(DateTime date) => date.AddDays(-(int)date.DayOfWeek).Date;

		/// <summary>
		/// On failure, listeners still get every cached vessel before the exception propagates.
		/// </summary>
		async Task<IEnumerable<VesselInfo>> GetVesselListAsync(CancellationToken ct)
		{
			try
			{
				return await mTrackingDataLoader.GetVesselsAsync(ct);
			}
			catch
			{
				NotifyAllVessels();
				throw;
			}
		}
	}
}
