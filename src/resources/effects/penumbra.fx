// The stand-in renderer reads only these technique, pass and parameter declarations: no shader code runs here.
// One jump-flooding step: spreads the nearest boundary and its penumbra by JfaStepLength.
float4x4 WorldViewProjection;
float LightRadius;
texture IntensityTexture;
texture ShadowMap;
texture SourceTexture;
float ShadowMapDelta;
float JfaStepLength;

technique JfaLight_Penumbra { pass P0 { } }
