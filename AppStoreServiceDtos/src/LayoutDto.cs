/*
 * Holds a layout's numeric id, its Guid identifier and its file name.
 */
using System;
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    public class LayoutDto
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public Guid LayoutId { get; set; }

        [DataMember]
        public string FileName { get; set; }
    }
}
