/*
 * Holds the property values of one AMQP message as plain fields behind get/set properties, to
 * satisfy IAmqpMessageProperties. The constructors set the headers, delivery mode and expiration,
 * with an optional correlation id; every other value starts at its type's default and is filled in
 * later through its setter. No property checks or converts what it stores.
 */
using System;
using System.Collections.Generic;

namespace CymaticLabs.Unity3D.Amqp {
	public class AMQPProps : IAmqpMessageProperties
	{
		private string _AppId;
		private Int64 _Timestamp;
		private string _ReplyToAddress;
		private string _ReplyTo;
		private string _ProtocolClassName;
		private int _ProtocolClassId;
		private byte _Priority;
		private bool _Persistent;
		private string _MessageId;
		private string _Expiration;
		private byte _DeliveryMode;
		private string _CorrelationId;
		private string _ContentType;
		private string _ContentEncoding;
		private string _ClusterId;
		private string _Type;
		private string _UserId;
		/// <summary>
		/// Both constructors replace this default with the caller's dictionary, so passing null
		/// leaves Headers null.
		/// </summary>
		private Dictionary<string, object> _Headers = new Dictionary<string, object> ();

		public AMQPProps(Dictionary<string, object> headears, string correlationId, byte deliveryMode, string expiration) {
			this._Headers = headears;
			this._CorrelationId = correlationId;
			this._DeliveryMode = deliveryMode;
			this._Expiration = expiration;
		}

		/// <summary>
		/// CorrelationId stays null with this overload.
		/// </summary>
		public AMQPProps(Dictionary<string, object> headears, byte deliveryMode, string expiration) {
			this._Headers = headears;
			this._DeliveryMode = deliveryMode;
			this._Expiration = expiration;
		}

		public string AppId
		{
			get { return this._AppId; }
			set { this._AppId = value; }
		}

		public Int64 Timestamp
		{
			get { return this._Timestamp; }
			set { this._Timestamp = value; }
		}

	    public string ReplyToAddress
		{
			get { return this._ReplyToAddress; }
			set { this._ReplyToAddress = value; }
		}

		public string ReplyTo
		{
			get { return this._ReplyTo; }
			set { this._ReplyTo = value; }
		}

		public string ProtocolClassName
		{
			get { return this._ProtocolClassName; }
			set { this._ProtocolClassName = value; }
		}

		public int ProtocolClassId
		{
			get { return this._ProtocolClassId; }
			set { this._ProtocolClassId = value; }
		}

		public byte Priority
		{
			get { return this._Priority; }
			set { this._Priority = value; }
		}

		/// <summary>
		/// Persistent and DeliveryMode are separate fields; setting one does not change the other.
		/// </summary>
		public bool Persistent
		{
			get { return this._Persistent; }
			set { this._Persistent = value; }
		}

		public string MessageId
		{
			get { return this._MessageId; }
			set { this._MessageId = value; }
		}

		/// <summary>
		/// Headers can only be supplied through a constructor; the getter returns that same
		/// dictionary, so changes made through either reference are seen by both.
		/// </summary>
		public IDictionary<string, object> Headers
		{
			get { return this._Headers; }
			set {; }
		}

		/// <summary>
		/// Expiration is kept as a string exactly as given, with no parsing.
		/// </summary>
		public string Expiration
		{
			get { return this._Expiration; }
			set { this._Expiration = value; }
		}

		public byte DeliveryMode
		{
			get { return this._DeliveryMode; }
			set { this._DeliveryMode = value; }
		}

	    public string CorrelationId
		{
			get { return this._CorrelationId; }
			set { this._CorrelationId = value; }
		}

		public string ContentType
		{
			get { return this._ContentType; }
			set { this._ContentType = value; }
		}

		public string ContentEncoding
		{
			get { return _ContentEncoding; }
			set { _ContentEncoding = value; }
		}

		public string ClusterId
		{
			get { return this._ClusterId; }
			set { this._ClusterId = value; }
		}

	    public string Type
		{
			get { return this._Type; }
			set { this._Type = value; }
		} 

		public string UserId
		{
			get { return this._UserId; }
			set { this._UserId = value; }
		}
	}
}
