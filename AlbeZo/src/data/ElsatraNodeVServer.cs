/*
 * Describes a serializable controller that adds a hardware model and an id to the base connection
 * info and name, and renders these, plus the inherited Version, as one bracketed line of text.
 */
using System;
using System.Linq;
using System.Text;

namespace AlbeZo.data
{
    [Serializable]
    public class ElsatraNodeVServer : ElsatraController
    {
        public ElsatraAdminVServer AdminVServer {get;set;}
        
        // Hardware platform.
        public String Model { get; private set; }

        /// <summary>
        /// Id is assigned here through the inherited property. Model is fixed once built, while
        /// AdminVServer stays null until set.
        /// </summary>
        public ElsatraNodeVServer(ElsatraConnectionInfo connectionInfo, String name, String id, String model):base(connectionInfo, name)
        {
            // The base constructor has already run at this point, so anything it does happens
            // before Id is assigned here.
            Id = id;
            Model = model;
        }

        public override String ToString()
        {
            StringBuilder b = new StringBuilder();

            // Output looks like ElsatraNodeVServer[name=n1, id=7, model=m, version=v]; a null
            // string field appends nothing, leaving, for example, "model=, " in its place.
            b.Append("ElsatraNodeVServer[");
            b.Append("name=");
            b.Append(Name);
            b.Append(", ");
            b.Append("id=");
            b.Append(Id);
            b.Append(", ");
            b.Append("model=");
            b.Append(Model);
            b.Append(", ");
            b.Append("version=");
            b.Append(Version);
            b.Append("]");

            return b.ToString();
        }

        public override bool Owns(string ip, string mountPath)
        {
            throw new System.NotImplementedException();
        }

        public override ElsatraVolume GetVolume(string mountPath)
        {
            throw new System.NotImplementedException();
        }
    }
}
