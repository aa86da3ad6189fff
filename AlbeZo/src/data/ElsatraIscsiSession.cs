/*
 * Holds one iSCSI session: its target session id, initiator node and alias names, and its list of
 * connections. Identity rests on the session id alone, so Equals, GetHashCode and == all ignore
 * the names and connections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AlbeZo.data
{
    public class ElsatraIscsiSession : ElsatraObject
    {
        public int TargetSessonId { get; private set; }
        public String InitiatorNodename { get; private set; }
        public String InitiatorAliasname { get; private set; }
        public List<ElsatraIscsiConnection> Connections { get; private set; }

        internal ElsatraIscsiSession(int targetSessionId, String initiatorNodename, String initiatorAliasname,
            List<ElsatraIscsiConnection> connections)
        {
            TargetSessonId = targetSessionId;
            InitiatorNodename = initiatorNodename;
            InitiatorAliasname = initiatorAliasname;
            // The list reference is stored as given, so changes the caller makes to it later show
            // through Connections.
            Connections = connections;
        }

        public override String ToString()
        {
            StringBuilder b = new StringBuilder();

            b.Append("ElsatraIscsiSession[");
            b.Append("TargetSessonId=");
            b.Append(TargetSessonId);
            b.Append(", ");
            b.Append("InitiatorNodename=");
            b.Append(InitiatorNodename);
            b.Append(", ");
            b.Append("InitiatorAliasname=");
            b.Append(InitiatorAliasname);
            b.Append(", ");
            b.Append("Connections=");
            // An empty list prints "Connections=" followed directly by "]".
            foreach (ElsatraIscsiConnection connection in Connections)
            {
                // Each entry gets the " connection = " prefix, with no commas between entries.
                b.Append(" connection = " + connection);
            }
            b.Append("]");

            return b.ToString();
        }

        public override bool Equals(object obj)
        {
            // Two sessions with the same id are equal even if their names or connections differ.
            return obj is ElsatraIscsiSession && this == (ElsatraIscsiSession)obj;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            // Hashes only the id, matching ==, so equal sessions always hash alike.
            hash = hash * 23 + TargetSessonId.GetHashCode();
            return hash;
        }

        public static bool operator ==(ElsatraIscsiSession x, ElsatraIscsiSession y)
        {
            if (object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (((object)x == null) || ((object)y == null))
            {
                return false;
            }

            // For example, sessions with ids 5 and 5 match whatever their initiators are.
            return x.TargetSessonId == y.TargetSessonId;
        }

        public static bool operator !=(ElsatraIscsiSession x, ElsatraIscsiSession y)
        {
            return !(x == y);
        }
    }
}
