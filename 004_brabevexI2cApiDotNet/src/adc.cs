namespace brabevex.I2cApi.DotNet {
using System;
using System.Runtime.InteropServices;
using brabevex.I2cApi.Cpp;

/// <summary>
/// Represents an A/D converter and is used to control the converter and the ADC device.
/// The instance of this class is automatically created and associated with <see cref="Board"/>.
/// One instance of <see cref="Adc"/> is assigned to each board and can be accessed via
/// <see cref="Board.Adc">Board().Adc</see>.
/// </summary>
/// <threading_model name="api"/>
public sealed partial class Adc {
	/// <summary>
	/// Handlers for this type of the event must have this C# delegate.
	/// </summary>
	public delegate void EventHandler(Adc adc);

	/// <summary>
	/// The event is generated, when sampling a value has been finished.
	/// </summary>
	public event EventHandler OnSamplingCompletion;
	/// <summary>
	/// The event is generated, when transmitting all samples of a burst has been finished.
	/// </summary>
	public event EventHandler OnTransmissionCompletion;

	/// <summary>
	/// The unmanaged pointers below are held raw, so nothing here frees them; their lifetime is
	/// governed by the owning board.
	/// </summary>
	private AdcData m_adc_data;
	private unsafe CAdc* m_adc;
	private unsafe SAdcData* m_adc_data_unmanaged;
	private unsafe ConvertSamplingCompletion* m_convert_sampling_completion;
	private unsafe ConvertTransmissionCompletion* m_convert_transmission_completion;

	private Board m_board;

	/// <summary>
	/// Takes the board's converter with its host buffer and completion callbacks, and has the
	/// callbacks raise the events.
	/// </summary>
	internal unsafe Adc(Board board) {
		m_board = board;
		m_adc = board.CppBoard.Adc;
		m_adc_data_unmanaged = m_adc->data;
		m_convert_sampling_completion = m_adc->sampling_completion;
		m_convert_transmission_completion = m_adc->transmission_completion;
		m_convert_sampling_completion->SetHandler(TriggerSamplingCompletion);
		m_convert_transmission_completion->SetHandler(TriggerTransmissionCompletion);
	}

	/// <summary>
	/// Samples per second.
	/// </summary>
	public unsafe int SamplingRate {
		set {
			m_adc->sampling_rate = value;
		}
	}

	/// <summary>
	/// Number of samples taken before the trigger, up to
	/// <see cref="HardwareInfo.adc_max_pretrigger"/>.
	/// </summary>
	public unsafe int PreTrigger {
		set {
			m_adc->pretrigger = value;
		}
	}

	public unsafe bool UseStartAsTrigger {
		set {
			m_adc->use_start_as_trigger = value;
		}
	}

	public unsafe bool UseStopAsTrigger {
		set {
			m_adc->use_stop_as_trigger = value;
		}
	}

	public unsafe bool UseAckAsTrigger {
		set {
			m_adc->use_ack_as_trigger = value;
		}
	}

	public unsafe bool UseNackAsTrigger {
		set {
			m_adc->use_nack_as_trigger = value;
		}
	}

	public unsafe bool UseErrorAsTrigger {
		set {
			m_adc->use_error_as_trigger = value;
		}
	}

	public unsafe bool UseTestpin1AsTrigger {
		set {
			m_adc->use_testpin1_as_trigger = value;
		}
	}

	public unsafe bool UseTestpin2AsTrigger {
		set {
			m_adc->use_testpin2_as_trigger = value;
		}
	}

	/// <summary>
	/// Starts sampling; <see cref="OnSamplingCompletion"/> is raised when it has finished.
	/// </summary>
	public void Start() {
		m_board.CppBoard.AdcStart();
	}

	public unsafe bool SamplingCompleted {
		get {
			return m_adc->sampling_completed;
		}
	}

	/// <summary>
	/// Transfers the samples into adc_data; <see cref="OnTransmissionCompletion"/> is raised
	/// when they are there.
	/// </summary>
	public void TransferData(AdcData adc_data) {
		m_adc_data = adc_data;
		m_board.CppBoard.AdcTransferData();
	}

	public unsafe bool TransmissionCompleted {
		get {
			return m_adc->transmission_completed;
		}
	}

	/// <summary>
	/// Copies the samples from the host buffer into the AdcData given to TransferData, then
	/// raises the event.
	/// </summary>
	private unsafe void TriggerTransmissionCompletion() {
		byte[] scl = new byte[m_adc_data_unmanaged->count];
		byte[] sda = new byte[m_adc_data_unmanaged->count];
		Marshal.Copy((IntPtr)m_adc_data_unmanaged->scl, scl, 0, scl.Length);
		Marshal.Copy((IntPtr)m_adc_data_unmanaged->sda, sda, 0, sda.Length);
		m_adc_data.data_scl.ByteArray = scl;
		m_adc_data.data_sda.ByteArray = sda;
		EventHandler handler = OnTransmissionCompletion;
		if (handler != null)
			handler(this);
	}

	/// <summary>
	/// Reads the event into a local first, so a handler removed by another thread between the null
	/// check and the call cannot cause a null dereference.
	/// </summary>
	public void TriggerSamplingCompletion() {
		EventHandler handler = OnSamplingCompletion;
		if (handler != null)
			handler(this);
	}
}
}
