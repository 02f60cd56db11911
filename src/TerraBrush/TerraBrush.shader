// Brush preview that TerraBrush projects onto the terrain: the brush texture's alpha, tinted by _Color.
Shader "Projector/TerraBrush"
{
    Properties
    {
        _Color ("Tint Color", Color) = (1, 1, 1, 1)
        _ShadowTex ("Brush", 2D) = "gray" {}
    }
    Subshader
    {
        Tags { "Queue" = "Transparent" }
        Pass
        {
            ZWrite Off
            Blend SrcAlpha OneMinusSrcAlpha
            Offset -1, -1

            CGPROGRAM
            #pragma vertex vert
            #pragma fragment frag
            #include "UnityCG.cginc"

            struct v2f
            {
                float4 uvShadow : TEXCOORD0;
                float4 pos : SV_POSITION;
            };

            float4x4 unity_Projector;
            fixed4 _Color;
            sampler2D _ShadowTex;

            v2f vert (float4 vertex : POSITION)
            {
                v2f o;
                o.pos = UnityObjectToClipPos(vertex);
                o.uvShadow = mul(unity_Projector, vertex);
                return o;
            }

            fixed4 frag (v2f i) : SV_Target
            {
                fixed4 brush = tex2Dproj(_ShadowTex, UNITY_PROJ_COORD(i.uvShadow));
                return fixed4(_Color.rgb, brush.a * _Color.a);
            }
            ENDCG
        }
    }
}
