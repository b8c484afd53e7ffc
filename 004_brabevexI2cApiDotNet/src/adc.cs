namespace brabevex.I2cApi.DotNet {
using System;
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

	public int SamplingRate {
		set {
			throw new NotImplementedException();
		}
	}

	public int PreTrigger {
		set {
			throw new NotImplementedException();
		}
	}

	public bool UseStartAsTrigger {
		set {
			throw new NotImplementedException();
		}
	}

	public bool UseStopAsTrigger {
		set {
			throw new NotImplementedException();
		}
	}

	public bool UseAckAsTrigger {
		set {
			throw new NotImplementedException();
		}
	}

	public bool UseNackAsTrigger {
		set {
			throw new NotImplementedException();
		}
	}

	public bool UseErrorAsTrigger {
		set {
			throw new NotImplementedException();
		}
	}

	public bool UseTestpin1AsTrigger {
		set {
			throw new NotImplementedException();
		}
	}

	public bool UseTestpin2AsTrigger {
		set {
			throw new NotImplementedException();
		}
	}

	public void Start() {
		throw new NotImplementedException();
	}

	public bool SamplingCompleted {
		get {
			throw new NotImplementedException();
		}
	}

	public void TransferData(AdcData adc_data) {
		throw new NotImplementedException();
	}

	public bool TransmissionCompleted {
		get {
			throw new NotImplementedException();
		}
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
