using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Unibase.Host
{
    /// <summary>Stand-in (Unibase platform): the answer's JSON holds every public property, as the
    /// platform's does, also of a class marked [DataContract] (which would otherwise send only its
    /// [DataMember]s).</summary>
    public class AllPropertiesResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization) =>
            base.CreateProperties(type, memberSerialization == MemberSerialization.OptIn ? MemberSerialization.OptOut : memberSerialization);
    }
}
