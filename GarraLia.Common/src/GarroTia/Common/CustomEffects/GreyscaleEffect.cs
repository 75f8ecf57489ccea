/*
 * Defines a WPF shader effect that draws its Input brush through a compiled pixel shader loaded
 * from the Greyscale.ps resource in its own assembly.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace GarroTia.Common.CustomEffects
{
    public class GreyscaleEffect : ShaderEffect
    {
        #region Fields

        public static readonly DependencyProperty InputProperty;
        private static readonly PixelShader _pixelShader;

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once per type: it binds Input to sampler register 0 and loads a single shader that
        /// every instance shares. Freezing makes the shader read-only so it can be shared.
        /// </summary>
        static GreyscaleEffect()
        {
            InputProperty = RegisterPixelShaderSamplerProperty("Input",
                typeof (GreyscaleEffect), 0);
            _pixelShader = new PixelShader();
            _pixelShader.UriSource = GarraLia.Common.Utils.PackUri.MakePackUri(typeof (GreyscaleEffect).Assembly,
                "CustomEffects/Bytecode/Greyscale.ps");
            _pixelShader.Freeze();
        }

        public GreyscaleEffect()
        {
            PixelShader = _pixelShader;
            // Pushes the current Input value to the shader so the sampler is set before any change
            // to Input occurs.
            UpdateShaderValue(InputProperty);
        }

        #endregion

        #region Public members

        public Brush Input
        {
            get { return (Brush) GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        #endregion
    }
}
