/*
 * Serializable data shapes for a JSON payload that pairs a list of authorized Int32 ids with an
 * InfoClient record holding a mail string, two DateTime values and two Int32 counters.
 */
using System;
using System.Collections.Generic;

namespace Ixroro.SVC.Update.JSON
{
    [Serializable]
    public class AuthorizedLogsClient
    {
        public List<Int32> AuthorizedIds { get; set; }

        public InfoClient InfoClient { get; set; }
    }

    [Serializable]
    public class InfoClient
    {
        public String Mail { get; set; }

        public DateTime FinContrat { get; set; }

        public Int32 IdJVS { get; set; }

        public Int32 NbPt { get; set; }

        public DateTime ServerDateTime { get; set; }
    }
}
