/*
 * Defines response envelopes: RequestResult holds the Status and Time that every response shares,
 * and each subclass adds one Result property typed to its payload, either a single object, a list
 * or a primitive value. The types hold no logic, so callers pick the subclass that matches the
 * payload they expect.
 */
using System;
using System.Collections.Generic;
using AlsaRex.Model;
using AlsaRex.DataClasses;

namespace AlsaRex.DataClesses
{
	/// <summary>
	/// Base for all envelopes here; it carries no payload of its own.
	/// </summary>
	public class RequestResult
	{
		public String Status { get; set; }

		public Int64 Time { get; set; }
	}

	public class CommandResult : RequestResult
	{
		public String Result { get; set; }
	}

	public class UserResult : RequestResult
	{
		public User Result { get; set; }
	}

    public class UnitResult : RequestResult
    {
        /// <summary>
        /// Fully qualified because both AlsaRex.Model and AlsaRex.DataClasses are imported; a
        /// bare Unit could become ambiguous.
        /// </summary>
        public AlsaRex.DataClasses.Unit Result { get; set; }
    }

    public class UnitsInfoResult : RequestResult
    {
        /// <summary>
        /// UnitInfo is written unqualified, so it must resolve to exactly one type across the
        /// imported namespaces.
        /// </summary>
        public List<UnitInfo> Result { get; set; }
    }

    public class UnitsResult : RequestResult
    {
        public List<AlsaRex.DataClasses.Unit> Result { get; set; }
    }

    public class PositionsResult : RequestResult
    {
        public List<AlsaRex.DataClasses.Position> Result { get; set; }
    }

    public class TweetsResult :  RequestResult
    {
        public List<AlsaRex.DataClasses.Tweet> Result { get; set; }
    }

	/// <summary>
	/// Value-typed payloads like this one and ByteResult default to false or zero when unset, which
	/// cannot be told apart from a real result.
	/// </summary>
	public class BoolResult : RequestResult
	{
		public Boolean Result { get; set; }
	}

	public class ByteResult : RequestResult
	{
		public Byte Result { get; set; }
	}

	public class ContactsResult : RequestResult
	{
		/// <summary>
		/// Contact comes from AlsaRex.Model, unlike the other payloads from AlsaRex.DataClasses.
		/// </summary>
		public List<AlsaRex.Model.Contact> Result { get; set; }
	}

	public class PushMessagesResult : RequestResult
	{
		public List<AlsaRex.DataClasses.PushMessage> Result { get; set; }
	}

	public class NotificationsResult : RequestResult
	{
		public List<AlsaRex.DataClasses.Notification> Result { get; set; }
	}
}
