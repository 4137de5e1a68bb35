/*
 * Enlarges a picture through a fixed pipeline. Optional pre-sharpening, wavelet denoising and
 * dithering prepare the pixels, a concrete subclass rescales them in OnResize, and optional edge
 * enhancement and post-sharpening finish the result. Each step that produces a new BitmapData
 * disposes the one it replaces, so the caller's source is consumed as soon as any replacing step
 * runs. All tuning values live in two PropertyCollections whose change callbacks return through
 * IPropertySource and are raised again as PropertyChanged. Presets are shared per concrete filter
 * type through a static dictionary that the first construction fills.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using NGPR.Helpers;
using NGPR.Properties;

namespace NGPR.Filters
{
	public abstract class ResizeFilter : IPropertySource, INotifyPropertyChanged
	{
		/// <summary>
		/// Resize calls this only when the scale factor is not 1 and disposes its input afterwards,
		/// so the result must be a separate bitmap and not the input itself.
		/// </summary>
		protected abstract BitmapData OnResize(BitmapData source, double scaleFactor, IProgressReporter progressReporter);

		/// <summary>
		/// Keyed by the runtime type of the concrete filter, so every instance of one filter kind
		/// sees the same presets.
		/// </summary>
		private static readonly Dictionary<Type, PresetCollection> PresetsDic = new Dictionary<Type, PresetCollection>();

		protected ResizeFilter()
		{
			UndoService = new UndoService();

			// Passing this lets every property report its changes back through
			// IPropertySource.OnPropertyChanged.
			EdgeProperties = new PropertyCollection(this);
			EdgeProperties.Add(_edgeBlurRadius = new FloatProperty("EdgeBlurRadius", 2f)
				{
					Label = Resources.EdgeBlurRadius,
					ToolTip = Resources.EdgeBlurRadius_ToolTip,
					Maximum = 10f,
					Minimum = 0f
				});
			EdgeProperties.Add(_edgeContrast = new FloatProperty("EdgeContrast", 0f)
			{
				Label = Resources.EdgeContrast,
				ToolTip = Resources.EdgeContrast_ToolTip,
				Maximum = 10f,
				Minimum = 0f
			});
			
			// This is the only edge setting that may be negative, and Resize runs the edge step
			// for any nonzero value.
			EdgeProperties.Add(_edgeBlurSharpen = new FloatProperty("EdgeBlurSharpen")
			{
				Label = Resources.EdgeBlurSharpen,
				ToolTip = Resources.EdgeBlurSharpen_ToolTip,
				Maximum = 10f,
				Minimum = -10f
			});
			EdgeProperties.Add(_gaussianKernelEdgeRadius = new FloatProperty("GaussianKernelEdgeRadius", 2f)
			{
				Label = Resources.GaussianKernelEdgeRadius,
				ToolTip = Resources.GaussianKernelEdgeRadius_ToolTip,
				Minimum = 1,
				Maximum = 16
			});
			EdgeProperties.Add(_gaussianKernelEdgeWidth = new IntProperty("GaussianKernelEdgeWidth", 16)
			{
				Label = Resources.GaussianKernelEdgeWidth,
				ToolTip = Resources.GaussianKernelEdgeWidth_ToolTip,
				Minimum = 1,
				Maximum = 40
			});
			EdgeProperties.Add(_lowEdgeThreshold = new FloatProperty("LowEdgeThreshold", 2.5f)
			{
				Label = Resources.LowEdgeThreshold,
				ToolTip = Resources.LowEdgeThreshold_ToolTip,
				Maximum = 20,
				Minimum = 1
			});
			EdgeProperties.Add(_highEdgeThreshold = new FloatProperty("HighEdgeThreshold", 7.5f)
			{
				Label = Resources.HighEdgeThreshold,
				ToolTip = Resources.HighEdgeThreshold_ToolTip,
				Maximum = 20,
				Minimum = 1
			});
			EdgeProperties.Add(_isNormalizeEdgeContrast = new BoolProperty("IsNormalizeEdgeContrast")
			{
				Label = Resources.NormalizeEdgeContrast,
				ToolTip = Resources.EdgeContrast_ToolTip
			});
			EdgeProperties.Add(_isShowEdge = new BoolProperty("IsShowEdge")
			{
				Label = Resources.ShowEdge
			});

			// These general settings drive the steps that run before and after the rescale in
			// Resize.
			Properties = new PropertyCollection(this);
			Properties.Add(_denoise = new FloatProperty("DeNoise")
				{
					Label = Resources.Denoise,
					ToolTip = Resources.Denoise_ToolTip,
					Maximum = 1f,
					Minimum = 0f
				});
			Properties.Add(_dither = new FloatProperty("Dither")
				{
					Label = Resources.Dither,
					ToolTip = Resources.Dither_ToolTip,
					Maximum = 1f,
					Minimum = 0f
				});
			Properties.Add(_preSharpen = new FloatProperty("PreSharpen")
				{
					Label = Resources.PreSharpen,
					ToolTip = Resources.PreSharpen_ToolTip,
					Maximum = 3f,
					Minimum = 0f
				});
			Properties.Add(_postSharpen = new FloatProperty("PostSharpen")
				{
					Label = Resources.PostSharpen,
					ToolTip = Resources.PostSharpen_ToolTip,
					Maximum = 3f,
					Minimum = 0f
				});

			// GetType returns the concrete subclass, so the first instance of each filter kind
			// creates the collection and later instances reuse it.
			var type = GetType();
			if (!PresetsDic.TryGetValue(type, out _presets))
				PresetsDic.Add(type, _presets = new PresetCollection(type));
		}

		#region Nested type: RandGen

		/// <summary>
		/// Gives a repeatable number sequence: the same seeds always yield the same values.
		/// </summary>
		protected sealed class RandGen
		{
			private long _rx;
			private long _ry;

			public RandGen()
			{
				this._rx = 639286192L;
				this._ry = 207155721L;
			}

			public RandGen(long xx, long yy)
			{
				this._rx = xx;
				this._ry = yy;
			}

			public long RandL()
			{
				// Both state words are updated from each other, and long arithmetic wraps on
				// overflow in the default unchecked context.
				this._rx = (this._rx ^ this._ry) + 78511087L + (this._ry >> 0x10);
				this._ry = this._ry * (this._rx >> 5) + 1130958141L + (this._rx >> 0x10);
				return this._ry;
			}

			public float RandF()
			{
				// Bits 5 to 20 of the new state give a value from 0 to 65535, which the multiplier
				// maps to the range 0 to about 1.
				return (((this.RandL() >> 5) & 65535L) * 1.5259022E-05f);
			}
		}

		#endregion

		/// <summary>
		/// Changes the pixels in place and returns nothing, so the caller keeps using the same
		/// bitmap.
		/// </summary>
		private static void AddDither(BitmapData source, float dither)
		{
			// With fixed seeds, an image of a given size gets the same noise pattern on every
			// call.
			var r = new RandGen(635017L, 934021L);
			// Walks from the last pixel back to the first. Changing this order would give each
			// pixel a different random value.
			for (var i = source.Height - 1; i > -1; i--)
			{
				for (var j = source.Width - 1; j > -1; j--)
				{
					// A signed value in [-1, 1] times a second value in [0, 1] keeps the noise in
					// [-1, 1] but weighted toward zero.
					var noise = (r.RandF() * 2f) - 1f;
					noise *= r.RandF();
					var pixel = source.Pixels[i * source.Width + j];
					// The weight is the smallest of half the dither amount, the channel value and
					// its distance to 1. Example: dither 1 and B 0.2 give weight 0.2, and noise
					// 0.5 moves B to 0.2 + 0.5*0.2*0.2 = 0.22, so dark and near-white channels
					// barely change.
					var weight = 0.5f * dither;
					if (pixel.B < weight)
						weight = pixel.B;
					if ((1f - pixel.B) < weight)
						weight = 1f - pixel.B;
					pixel.B += noise * weight * pixel.B;
					weight = 0.5f * dither;
					if (pixel.G < weight)
						weight = pixel.G;
					if ((1f - pixel.G) < weight)
						weight = 1f - pixel.G;
					pixel.G += noise * weight * pixel.G;
					weight = 0.5f * dither;
					if (pixel.R < weight)
						weight = pixel.R;
					if ((1f - pixel.R) < weight)
						weight = 1f - pixel.R;
					pixel.R += noise * weight * pixel.R;
					// The changed copy is written back to the array.
					source.Pixels[i * source.Width + j] = pixel;
				}
			}
		}

		void IPropertySource.OnPropertyChanged(Property p)
		{
			RaisePropertyChanged(p.Name);
		}

		protected void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Returns a task that has not been started, so the caller must start it. The cancellation
		/// token stops it from running if cancellation comes before it starts.
		/// </summary>
		public Task<BitmapData> Resize(BitmapData source, double scaleFactor, IProgressReporter progressReporter)
		{
			return new Task<BitmapData>(() =>
				{
					BitmapData next, current = source;

					if (PreSharpen > 0)
					{
						next = Sharpen(current, PreSharpen);
						current.Dispose();
						current = next;
					}
					// Denoising and dithering work on current in place, so no disposal is needed here.
					if (DeNoise > 0)
						WaveletDenoiser.Denoise(current, DeNoise);
					if (Dither > 0)
						AddDither(current, Dither);

					if (scaleFactor != 1)
					{
						next = OnResize(current, scaleFactor, progressReporter);
						current.Dispose();
						current = next;
					}

					// The edge step runs if any of these three settings asks for it.
					if (EdgeBlurSharpen != 0f || EdgeContrast > 0f || IsShowEdge)
					{
						next = new EdgeEnhancement(current).Process(IsShowEdge, IsNormalizeEdgeContrast, LowEdgeThreshold, HighEdgeThreshold, GaussianKernelEdgeRadius,
						                                    GaussianKernelEdgeWidth, EdgeBlurSharpen, EdgeContrast, EdgeBlurRadius);
						current.Dispose();
						current = next;
					}

					// Progress is marked complete before the post-sharpen step, which still runs
					// afterwards.
					progressReporter.Complete();

					if (PostSharpen > 0)
					{
						next = Sharpen(current, PostSharpen);
						current.Dispose();
						return next;
					}

					return current;
				}, progressReporter.CancellationToken);
		}

		/// <summary>
		/// Unsharp masking with a 3x3 kernel. The result is a new bitmap and the input is left
		/// unchanged.
		/// </summary>
		private static BitmapData Sharpen(BitmapData bitmapData, float radius)
		{
			// Returns the same instance. A caller that disposes its input after this call must
			// avoid the zero case.
			if (radius == 0f)
				//No sharpening required
				return bitmapData;

			var input = bitmapData.Pixels;
			var output = new Float3[input.Length];
			var width = bitmapData.Width;

			int i;

			//Unchanged first and last rows
			var z = (bitmapData.Height - 1) * width;
			// The kernel needs all eight neighbours, so the outer rows and columns are copied
			// unchanged.
			for (i = 0; i < bitmapData.Width; i++)
			{
				output[i] = input[i];
				output[z + i] = input[z + i];
			}
			//unchanged first and last columns
			for (i = 0; i < bitmapData.Height; i++)
			{
				output[i * width] = input[i * width];
				output[i * width + bitmapData.Width - 1] = input[i * width + bitmapData.Width - 1];
			}

			// Interior rows run in parallel. Each iteration reads only input and writes only its
			// own row of output, so the rows do not interfere.
			Parallel.For(1, bitmapData.Height - 1, y =>
				{
					for (var x = 1; x < bitmapData.Width - 1; x++)
					{
						//calculate blur
						var sum = input[(y - 1) * width + x] + input[y * width + x - 1];
						sum += input[y * width + x + 1] + input[(y + 1) * width + x];
						sum *= 2f;
						sum += input[(y - 1) * width + x - 1] + input[(y - 1) * width + x + 1];
						sum += input[(y + 1) * width + x - 1] + input[(y + 1) * width + x + 1];
						sum /= 12f;

						sum -= input[y * width + x];
						// After the subtraction, sum holds the blur minus the centre, and the
						// centre is pushed away from the blur. Example: centre 0.5, blur 0.4 and
						// radius 1 give 0.5 - (0.4 - 0.5) = 0.6.
						sum = input[y * width + x] - (sum * radius);
						sum.Clip();
						output[y * width + x] = sum;
					}
				});

			return new BitmapData(output, bitmapData.Width, bitmapData.Height);
		}

		private readonly FloatProperty _denoise;

		private readonly FloatProperty _dither;

		private readonly FloatProperty _edgeBlurRadius;

		private readonly FloatProperty _edgeContrast;

		private readonly FloatProperty _edgeBlurSharpen;

		private readonly FloatProperty _gaussianKernelEdgeRadius;

		private readonly IntProperty _gaussianKernelEdgeWidth;

		private readonly FloatProperty _highEdgeThreshold;

		private readonly BoolProperty _isNormalizeEdgeContrast;

		private readonly BoolProperty _isShowEdge;

		private readonly FloatProperty _lowEdgeThreshold;

		private readonly FloatProperty _postSharpen;
		/// <summary>
		/// Holds the collection shared with all instances of the same concrete type.
		/// </summary>
		private readonly PresetCollection _presets;

		private readonly FloatProperty _preSharpen;

		public float EdgeContrast
		{
			get { return _edgeContrast.Value; }
			set { _edgeContrast.Value = value; }
		}

		public float DeNoise
		{
			get { return _denoise.Value; }
			set { _denoise.Value = value; }
		}

		public float Dither
		{
			get { return _dither.Value; }
			set { _dither.Value = value; }
		}

		public PropertyCollection EdgeProperties { get; private set; }

		public float EdgeBlurRadius
		{
			get { return _edgeBlurRadius.Value; }
			set { _edgeBlurRadius.Value = value; }
		}

		public float EdgeBlurSharpen
		{
			get { return _edgeBlurSharpen.Value; }
			set { _edgeBlurSharpen.Value = value; }
		}

		public string FilterName { get; set; }

		public float GaussianKernelEdgeRadius
		{
			get { return _gaussianKernelEdgeRadius.Value; }
			set { _gaussianKernelEdgeRadius.Value = value; }
		}

		public int GaussianKernelEdgeWidth
		{
			get { return _gaussianKernelEdgeWidth.Value; }
			set { _gaussianKernelEdgeWidth.Value = value; }
		}

		public float HighEdgeThreshold
		{
			get { return _highEdgeThreshold.Value; }
			set { _highEdgeThreshold.Value = value; }
		}

		public bool IsShowEdge
		{
			get { return _isShowEdge.Value; }
			set { _isShowEdge.Value = value; }
		}

		public bool IsNormalizeEdgeContrast
		{
			get { return _isNormalizeEdgeContrast.Value; }
			set { _isNormalizeEdgeContrast.Value = value; }
		}

		public float LowEdgeThreshold
		{
			get { return _lowEdgeThreshold.Value; }
			set { _lowEdgeThreshold.Value = value; }
		}

		public float PreSharpen
		{
			get { return _preSharpen.Value; }
			set { _preSharpen.Value = value; }
		}

		public float PostSharpen
		{
			get { return _postSharpen.Value; }
			set { _postSharpen.Value = value; }
		}

		public PresetCollection Presets
		{
			get { return _presets; }
		}

		public PropertyCollection Properties { get; private set; }

		internal UndoService UndoService { get; private set; }
		public abstract int KernelRadius { get; }

		/// <summary>
		/// Raised with the property's name whenever a setting in either collection changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
	}
}
