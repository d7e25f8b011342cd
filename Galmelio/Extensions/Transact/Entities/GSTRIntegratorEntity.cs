/*
 * Persistent entity for a GST integrator row. It holds the same fields as the GSTRIntegrator
 * request plus StageUpdatedDate, keyed by a long id mapped to the GSTIntegratorId column.
 */
using System;

using Unibase.Platform.Data;

using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;


namespace Galmelio.Extensions.Transact.Entities
{
    [Serializable]
    [Table("TTeamTransact_GSTIntegrators")]
    class GSTRIntegratorEntity : BaseEntity, IEntity<long>
    {
        #region Properties
        /// <summary>
        /// Gets or sets the GSTIntegratorId.
        /// </summary> 
        [Column("GSTIntegratorId")]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long __Id { get; set; }

         public string  IntegratorName { get; set; }
         public string ReturnPeriod { get; set; }
         public string  Description { get; set; }
        /// <summary>
        /// Gets or sets the GSTStatusId.
        /// </summary> 
        public int  GSTStatusId { get; set; }
        public long StageId { get; set; }
            /// <summary>
            /// This field has no counterpart on the GSTRIntegrator request, so it is not filled
            /// when copying from that request.
            /// </summary>
            public DateTime StageUpdatedDate { get; set; }

        public DateTime FromDate { get; set; }
    
        public DateTime  ToDate { get; set; }
        public long  InstalledPageId { get; set; }

        public string __PkColumn { get { return "GSTIntegratorId "; } }
        public string __TableName { get { return "galmeliotransact_gstintegrators"; } }

        /// <summary>
        /// Always returns false, so nothing in this type ever marks an instance as new or unsaved.
        /// </summary>
        public bool IsTransient()
        {
            return false;
        }
        #endregion
    }
}
