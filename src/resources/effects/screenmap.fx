// The stand-in renderer reads only these technique, pass and parameter declarations: no shader code runs here.
// A texture shown in a rectangle of the screen: depths stretched with an alpha, or the blue channel.
texture ScreenTexture;
float Alpha;
float Stretch;

technique AlphaStretch { pass P0 { } }
technique BlueChannel { pass P0 { } }
