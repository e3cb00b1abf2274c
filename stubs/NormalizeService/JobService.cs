// Stand-in for the Normalize service's job service (IJobService): keeps what the console stores for
// its jobs (so far: user tracking) in the data folder.
using System;
using System.Collections.Generic;
using System.Linq;
using torsatra.Common.DTO.Jober.Security;
using torsatra.Common.ServiceInterfaces;

namespace NormalizeService
{
    public partial class JobService : MarshalByRefObject, IJobService
    {
        public const string UserTrackFile = "UserTrack.json";

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public int AddTracking(UserTrack track)
        {
            if (track == null) throw new ArgumentNullException("track");
            Store.Data.Update<List<UserTrack>>(UserTrackFile, list =>
            {
                track.Id = list.Count == 0 ? 1 : list.Max(t => t.Id) + 1;
                if (track.CreateTime == default(DateTime)) track.CreateTime = DateTime.Now;
                list.Add(track);
                return list;
            });
            return track.Id;
        }
    }
}
