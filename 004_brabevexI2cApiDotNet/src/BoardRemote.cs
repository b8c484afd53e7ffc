namespace brabevex.I2cApi.DotNet {
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Collections;
using System.Net;

/// <summary>
/// Represents global, non-board-specific board functions.
///
/// This class defines global functions which are associated with all boards in general - not
/// only with a particular board instance.
/// In .NET, the use of overload methods is preferred. There are no static class methods defined.
/// </summary>
/// <threading_model name="all"/>
public sealed partial class BoardRemote {
	/// <summary>
	/// Saved schedulers.
	/// </summary>
	[Serializable]
	public sealed class Scheduler : ICloneable, ISerializable {
		public string remote_address;
		public ushort remote_port;
		public string password;
		public bool enable;

		/// <summary>
		/// Data written without a port falls back to 3000; a new scheduler read back from stored
		/// data always starts enabled, because enable is never serialized.
		/// </summary>
		public Scheduler(SerializationInfo info, StreamingContext context) {
			remote_address = info.GetString("ip_address");
			try {
				remote_port = info.GetUInt16("ip_port");
			} catch (SerializationException) {
				remote_port = 3000;
			}
			password = info.GetString("password");
			enable = true;
		}
		public Scheduler(string _remote_address, ushort _remote_port, string _password) {
			// Clone on a string returns the same instance, so a null address or password throws
			// here.
			remote_address = (string)_remote_address.Clone();
			remote_port = _remote_port;
			password = (string)_password.Clone();
			enable = true;
		}

		public object Clone() {
			Scheduler s = new Scheduler(remote_address, remote_port, password);
			// The constructor always sets enable to true, so the flag is copied across afterwards.
			s.enable = enable;
			return s;
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			// Uses the same assembly name as I2cAddress, so both types bind to the same assembly
			// when deserialized.
			info.AssemblyName = "i2capi_dotnet";
			info.AddValue("ip_address", remote_address);
			info.AddValue("ip_port", remote_port);
			info.AddValue("password", password);
		}
	}

	private ArrayList m_schedulers;

	public BoardRemote() {
		m_schedulers = new ArrayList();
		// The list always starts with a local scheduler on the board's default scheduler port and
		// no password.
		m_schedulers.Add(new Scheduler("127.0.0.1", Board.GetSchedulerIpPort(), ""));
	}

	/// <summary>
	/// Returns preconfigured schedulers.
	/// </summary>
	public ArrayList SchedulerList {
		get {
			return m_schedulers;
		}
	}

	/// <summary>
	/// Determines, if the boards are available.
	/// </summary>
	/// <param name="boards">A list of boards, object type <see cref="HardwareInfo"/>.</param>
	/// <param name="status">List to be filled in, object type <see cref="System.Boolean"/>.</param>
	public void AreBoardsAvailable(ArrayList boards, ArrayList status) {
		Board board_tmp = null;
		ushort port_tmp = 0;
		status.Clear();

		for (int n = 0; n < boards.Count; ++n) {
			bool p = false;
			HardwareInfo board = boards[n] as HardwareInfo;
			// One temporary board is reused while consecutive entries share an address and port, so
			// sorting the input by address saves connections.
			if (board_tmp != null) {
				if (string.Compare(board.ip_address, board_tmp.SchedulerIpAddress) != 0 || board.ip_port != port_tmp) {
					board_tmp.Dispose();
					board_tmp = null;
				}
			}

			if (board_tmp == null) {
				// A failure to connect or to query is swallowed, and that board is reported as
				// unavailable.
				try {
					board_tmp = CreateBoard(board.ip_address, board.ip_port, board.dns_name);
					port_tmp = board.ip_port;
				} catch (Exception) {
				}
			}

			if (board_tmp != null) {
				try {
					p = board_tmp.IsBoardAvailable(board.serial_number, board.board_type);
				} catch (Exception) {
				}
			}
			// Exactly one flag is added per input entry, so status lines up index for index with
			// boards.
			status.Add(p);
		}

		if (board_tmp != null)
			board_tmp.Dispose();
	}

	/// <summary>
	/// A board object for the scheduler at ip_address. Port and password come from the entry of
	/// SchedulerList for that scheduler, found by its address or by the host name it resolves to
	/// (dns_name); a scheduler not in the list is reached on ip_port without a password.
	/// </summary>
	private Board CreateBoard(string ip_address, ushort ip_port, string dns_name) {
		Scheduler scheduler = null;
		for (int n = 0; n < m_schedulers.Count && scheduler == null; ++n) {
			Scheduler s = m_schedulers[n] as Scheduler;
			if (string.Compare(s.remote_address, ip_address) == 0)
				scheduler = s;
			else if (dns_name.Length != 0) {
				// A name that does not resolve matches nothing.
				try {
					if (string.Compare(DnsResolve(s.remote_address), dns_name, true) == 0)
						scheduler = s;
				} catch (System.Exception) {
				}
			}
		}

		if (scheduler == null)
			scheduler = new Scheduler(ip_address, ip_port, "");
		CheckLocalhostEntry(scheduler);
		// The board keeps ip_address as its scheduler address, so AreBoardsAvailable can reuse
		// it for the next entry of the same address.
		return new Board(ip_address, scheduler.remote_port, scheduler.password);
	}

	private void CheckLocalhostEntry(Scheduler scheduler) {
		// The local entry never keeps a password or a custom port; both are reset to the defaults.
		if (string.Compare(scheduler.remote_address, "127.0.0.1") == 0) {
			scheduler.password = "";
			scheduler.remote_port = Board.GetSchedulerIpPort();
		}
	}

	private string DnsResolve(string host_name) {
		return Dns.Resolve(host_name).HostName;
	}
}
}
