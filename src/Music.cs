using UnityEngine;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System.Collections.Generic;

[ExecuteInEditMode]
public class Music : MonoBehaviour {
	private int sampleRate = 44100; //audio quality measured in frames/samples per second	
	public bool generate;

	WaveFileWriter writer;

	Dictionary<string, double> freq2 = new Dictionary<string, double>
	{
		{"C", 16.35},
		{"C#", 17.32},
		{"D", 18.35},
		{"D#", 19.45},
		{"E", 20.60},
		{"F", 21.83},
		{"F#", 23.12},
		{"G", 24.50},
		{"G#", 25.96},
		{"A", 27.50},
		{"A#", 29.14},
		{"B", 30.87},
	};

	double[] freq = {55, 61.74, 69.3, 77.78, 82.41, 92.5, 103.83}; //A min

	/// <summary>
	/// Acts as an inspector button: ticking generate writes the file once, then the flag is
	/// cleared.
	/// </summary>
	void OnValidate() {
		if (generate) {
			Generate();
		}
		generate = false;
	}

	public byte[] bytes(string input) {
        return System.Text.Encoding.ASCII.GetBytes(input);
    }

	public double note(int index) {
		// Index counts steps of the seven-note scale; 10 gives freq[3] * 2 = 155.56 Hz, 30 gives
		// freq[2] * 16 = 1108.8 Hz and -1 gives freq[6] / 2 = 51.92 Hz.
		return freq[(index % 7 + 7) % 7] * Mathf.Pow(2f, Mathf.Floor(index / 7f));
	}

	public void Generate() {
		string filename = "Assets/Sounds/output1.wav";
		WaveFormat waveFormat = new WaveFormat(sampleRate, 16, 1);	//16bit channels rec=1	
		writer = new WaveFileWriter(filename, waveFormat); //write audio file	

		try {
		for (int i = 0; i < 10; i++) {
			// The start is 10..29; each following note moves up or down 1 to 3 steps, so the index
			// can drift outside that range.
			int note = Random.Range(10, 30);	
			float duration = 0.2f;
			int toAdd = 1; //trend
			
			AddViolin(this.note(note), 0.2);

			// The Random.Range bound is drawn again at each check, so the number of notes per
			// phrase is not fixed to one draw.
			for (int j = 0; j < Random.Range (2, 7); j++) { //notes per melody
				float chance = Random.Range(0f, 1f);
				// After a step of 1, a step of 1 is likelier (0.7) than after a larger step (0.4),
				// which keeps melodies smooth.
				if (chance < (toAdd == 1 ? 0.7: 0.4)) {
						toAdd = 1;
				}
				else if (chance < (toAdd == 1 ? 0.9 : 0.7)) {
						toAdd = 2;
				}
				else  {
						toAdd = 3;
				}
				
				chance = Random.Range(0f, 1f);
				if (chance < 0.5) {
						note -= toAdd;
				}
				else {
						note += toAdd;
				}

				chance = Random.Range(0f, 1f);
				if (chance < 0.3) {
						duration = 0.2f;
				}
				else if (chance < 0.8) {
						duration = 0.4f;
				}
				else  {
						duration = 0.6f;
				}

				AddViolin(this.note(note), duration);
			}
		}
		} finally {
			writer.Close();
		}
		print("Audio file created: " + filename);
	}

	/// <summary>
	/// The duration is in seconds; 0.2 s at 44100 Hz gives 8820 samples.
	/// </summary>
	void AddViolin(double pitch, double duration) {
		float frequency = (float)pitch;
		float amplitude = 0.2f;
		float length = (float)duration;
		
		float attackTime = 0f;
		float attack = 0.05f;
		float releaseTime = 0.3f;
		float release = 0.1f;

		float noiseLevel = 0.03f;

		for (int i = 0; i < length * sampleRate; i++) {
			double envelope = 0;

			//ADR + volume increased slow at start
			if (i < attackTime * sampleRate) {
				envelope = i /(attackTime * sampleRate);
			} else if (i < (attackTime + attack) * sampleRate) {
				// Falls from 1 to releaseTime (0.3) over the 0.05 s attack, then holds at 0.3.
				envelope = 1 - (1 - releaseTime) * (i - attackTime * sampleRate) / (attack * sampleRate);
			} else if (i < (length - release) * sampleRate) {
				envelope = releaseTime;
			} else {
				// Fades to 0 over the last 0.1 s; with a duration under 0.1 s the hold is skipped.
				envelope = releaseTime * (1 - (i - (length - release) * sampleRate) / (release * sampleRate));
			}

			// Generate a sine wave at the note frequency
			float basic = amplitude * Mathf.Sin(2 * Mathf.PI * frequency * i / sampleRate);

			float over1 = amplitude * Mathf.Sin(2 * Mathf.PI * frequency * 2 * i / sampleRate) * 0.5f; //octave above
			float over2 = amplitude * Mathf.Sin(2 * Mathf.PI * frequency * 3 * i / sampleRate) * 0.2f;

			// Add some noise to the wave to resemble violin
			float noise = noiseLevel * (2 * Random.Range(0f, 1f) - 1);
			
			// Generate the final wave by modulating the sine wave with the ADSR envelope
			float sample = (float)(envelope * (basic + over1 + over2 + noise)); //attack release adsr

			writer.WriteSample(sample);
		}
	}

	void AddViolin2(double pitch, double duration) {
		float frequency = (float)pitch;
		float amplitude = 0.2f;
		
		var carrier = new SignalGenerator() {
			Gain = amplitude, 
			Frequency = frequency,
			Type = SignalGeneratorType.Sin
		};

		var harmonic = new SignalGenerator() {
			Gain = amplitude * 0.5, 
			Frequency = frequency * 2,
			Type = SignalGeneratorType.Sin // double frequency for harmonic effect
		};
		var harmonic2 = new SignalGenerator() {
			Gain = amplitude * 0.2, 
			Frequency = frequency * 3,
			Type = SignalGeneratorType.Sin
		};

		var mixer = new MixingSampleProvider(new [] {carrier, harmonic, harmonic2});
	}

	private float rand() {
		float t = 1;
		return Random.Range(-t, t);
	}
}
