/*
 * Defines a job with JobType "TEST" and no settings of its own. CreateEmpty fills only base job
 * members, with zeros, empty strings and an empty combine list.
 */
using System;
using System.Collections.Generic;
using torsatra.Common.DTO.Jober.Config;

namespace torsatra.Common.DTO.Jober.Process
{
    [Serializable]
    public class TestProcess : BaseJobProcess
    {
        public TestProcess()
        {
            this.JobType = "TEST";
        }

        public static TestProcess CreateEmpty()
        {
            return new TestProcess()
            {
                JobId = 0,
                JobName = "Test Process for NBF",
                CombineTo = 0,
                ActivateDeduping = 0,
                CombineDedupingKey = "",
                CombineList = new List<JobCombine>(),
                LastInfo = "",
            };
        }
    }
}
