using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Syrenor.Index
{
    /// <summary>
    /// Index entry for one match: start and length in characters, field index, and offset, with -1
    /// marking a part that is not known.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://search-vendor.example/zendarel/Index")]
    internal sealed class Position : IComparable
    {
        /// <summary>
        /// Fields are set only in the constructor and, through the private setters, by the data
        /// contract serializer, so a Position never changes once built except for HitsCode.
        /// </summary>
        private int _start;
        private int _length;
        private int _fieldIndex;
        private int _offset;

        /// <summary>
        /// Gets the start.
        /// </summary>
        /// <value>The start.</value>
        [DataMember]
        public int Start { get { return _start; } private set { _start = value; } }

        /// <summary>
        /// Gets the length.
        /// </summary>
        /// <value>The length.</value>
        [DataMember]
        public int Length { get { return _length; } private set { _length = value; } }

        /// <summary>
        /// Gets the index of the field.
        /// </summary>
        /// <value>The index of the field.</value>
        [DataMember]
        public int FieldIndex { get { return _fieldIndex; } private set { _fieldIndex = value; } }

        /// <summary>
        /// Gets the offset.
        /// </summary>
        /// <value>The offset.</value>
        [DataMember]
        public int Offset { get { return _offset; } private set { _offset = value; } }
        
        /// <summary>
        /// Gets or sets the hits code.
        /// </summary>
        /// <value>The hits code.</value>
        [DataMember]
        public int HitsCode { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Position"/> class.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="length">The length.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="fieldIndex">Index of the field.</param>
        public Position(int start, int length, int offset, int fieldIndex)
        {
            _start = start;
            _length = length;
            _offset = offset;
            _fieldIndex = fieldIndex;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Position"/> class.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="length">The length.</param>
        /// <param name="fieldindex">The fieldindex.</param>
        public Position(int start, int length, int fieldindex)
            : this(start, length, -1, fieldindex)
        { }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Position"/> class.
        /// </summary>
        /// <param name="fieldIndex">Index of the field.</param>
        public Position(int fieldIndex)
            : this(-1, -1, -1, fieldIndex)
        { }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
        /// <returns>
        /// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Equality covers Start, Length, FieldIndex and Offset only; HitsCode is ignored, so
            // two positions with different hit codes are equal.
            Position position = obj as Position;
            return (position != null)
                && Start == position.Start
                && Length == position.Length
                && FieldIndex == position.FieldIndex
                && Offset == position.Offset;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="M:System.Object.GetHashCode"/> must be overridden when <see cref="M:System.Object.Equals(System.Object)"/> is overridden.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Hash is built from the same four values Equals uses, joined by underscores, e.g.
            // field 2, start 10, length 5, offset -1 gives "2_10_5_-1".
            return string.Format("{0}_{1}_{2}_{3}",
                FieldIndex,
                Start,
                Length,
                Offset).GetHashCode();
        }

        /// <summary>
        /// Compares the current instance with another object of the same type.
        /// </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns>
        /// A 32-bit signed integer that indicates the relative order of the objects being compared. The return value has the following meanings:Value Meaning Less than zero This instance is less than <paramref name="obj"/>. Zero This instance is equal to <paramref name="obj"/>. Greater than zero This instance is greater than <paramref name="obj"/>.
        /// </returns>
        /// <exception cref="T:System.ArgumentException">
        /// 	<paramref name="obj"/> is not the same type as this instance. </exception>
        public int CompareTo(object obj)
        {
            // Ordering uses Start alone, so positions in different fields with the same start sort
            // as equal. A non-Position argument makes the cast yield null and throws
            // NullReferenceException.
            return _start.CompareTo((obj as Position)._start);
        }
    }
}
