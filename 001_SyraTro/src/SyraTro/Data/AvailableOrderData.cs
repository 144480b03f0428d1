/*
 * Carries an order's header fields (number, name, comment, customer, length unit and reference
 * image) as a data contract for serialization. Values live in the private fields, which are data
 * members themselves; the public properties only read those fields, so after construction the
 * values change only through Update. The copy constructor and Update copy the same six fields, and
 * a null source leaves the target untouched.
 */
using System.Runtime.Serialization;

namespace SyraTro.Data {

    /// <summary>
    /// Copy of OrderData - for transfer of a set of reels (for saves, as well as queries and results)
    /// </summary>
    /// <remarks>All the order fields are the same as in OrderData class except for _reels field, so the fields alone are already defined here</remarks>
    [DataContract]
    public class AvailableOrderData
    {
        [DataMember]
        private string _ordername;
        [DataMember]
        private string _ordernumber;
        [DataMember]
        private string _comment;
        [DataMember]
        private string _customer;
        [DataMember]
        private string _lengthUnit;
        [DataMember]
        private string _refImage;

        /// <summary>
        /// Note the argument order: number comes first here, while the name field is assigned first
        /// in the body.
        /// </summary>
        public AvailableOrderData(string number, string name, string comment, string customer, string lengthUnit, string refImage)
        {
            _ordername = name;
            _ordernumber = number;
            _comment = comment;
            _customer = customer;
            _lengthUnit = lengthUnit;
            _refImage = refImage;
        }

        /// <summary>
        /// With a null source, Update does nothing, so every field stays null.
        /// </summary>
        public AvailableOrderData(AvailableOrderData src)
        {
            Update(src);
        }

        public AvailableOrderData()
        {
        }

        [DataMember]
        public string Ordernumber
        {
            get
            {
                return _ordernumber;
            }
            // The empty setter discards whatever is assigned, so the field alone holds the value.
            private set
            {
            }
        }

        [DataMember]
        public string Ordername
        {
            get
            {
                return _ordername;
            }
            private set
            {
            }
        }

        [DataMember]
        public string Comment
        {
            get
            {
                return _comment;
            }
            private set
            {
            }
        }

        [DataMember]
        public string Customer
        {
            get
            {
                return _customer;
            }
            private set
            {
            }
        }

        [DataMember]
        public string LengthUnit
        {
            get
            {
                return _lengthUnit;
            }
            private set
            {
            }
        }

        [DataMember]
        public string RefImage
        {
            get
            {
                return _refImage;
            }
            private set
            {
            }
        }

        /// <summary>
        /// Copies string references only; a null source is ignored rather than clearing the current
        /// values.
        /// </summary>
        public void Update(AvailableOrderData src)
        {
            if (src != null)
            {
                _ordername = src.Ordername;
                _ordernumber = src.Ordernumber;
                _comment = src.Comment;
                _customer = src.Customer;
                _lengthUnit = src.LengthUnit;
                _refImage = src.RefImage;
            }
        }
    }
}
