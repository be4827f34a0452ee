using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DesignDoll
{
    /// <summary>
    /// シェーダーへのパラメータ設定のまとめクラス
    /// </summary>
    public static class EffectParameterAdmin
    {
        /// <summary>シェーダー側で行う射影の種類(MakeProjectionType)</summary>
        public enum ShaderMakeProjectionType
        {
            NORMAL,
            FAKE,
            REAL,
            LENS,
        }

        private static Random random = new Random();

        /// <summary>素体・手・足で共有しているエフェクト</summary>
        private static Effect modelEffect
        {
            get { return Contents.baseModel.Meshes[0].Effects[0]; }
        }

        /// <summary>カメラとライトを設定するエフェクト</summary>
        private static Effect[] sceneEffects
        {
            get { return new Effect[] { modelEffect, Ground.effect, Contents.boxEffect }; }
        }

        /// <summary>
        /// 起動時に変わらない値を設定する
        /// </summary>
        public static void Init()
        {
            modelEffect.Parameters["ViewMaxFar"].SetValue(Interface.MainWindow.ViewMaxfar);
            modelEffect.Parameters["EnvironmentMapTexture1"].SetValue(Contents.EnvironmentMapTexture1);
            modelEffect.Parameters["EnvironmentMapTexture2"].SetValue(Contents.EnvironmentMapTexture2);
            modelEffect.Parameters["SketchTexture"].SetValue(Contents.sketchTexture);
            Contents.ssaoEffect.Parameters["RandomTexture"].SetValue(Contents.randomTexture);

            //リソースデータの月日の範囲チェック
            dynamic mainFunc = typeof(Interface.MainWindow).GetField("MainFunc").GetValue(null);
            mainFunc[1] = new Func<bool>(() =>
            {
                dynamic resourceData = typeof(XNAObject).GetField("ResourceData").GetValue(null);
                return (1 <= resourceData[2]) && (resourceData[2] <= 12)
                    && (1 <= resourceData[3]) && (resourceData[3] <= 31);
            });
        }

        /// <summary>
        /// 環境設定の値を設定する
        /// </summary>
        public static void SetEnvironment()
        {
            modelEffect.Parameters["SHADOW_MAP_OFFSET"].SetValue(0.5f + 0.5f / Interface.Properties.Settings.Default.ShadowMapSize);
        }

        /// <summary>
        /// エフェクト設定(質感)を設定する
        /// </summary>
        public static void SetEffectSetting(Effect effect, EffectSetting setting)
        {
            effect.Parameters["LightLenColor"].SetValue(EffectAdmin.lightLenColor);
            effect.Parameters["CameraLenColor"].SetValue(EffectAdmin.cameraLenColor);
            effect.Parameters["RimLightColor"].SetValue(EffectAdmin.RimColor);
            effect.Parameters["ShadowColor"].SetValue(setting.ShadowColor);
            effect.Parameters["SpecularColor"].SetValue(setting.SpecularColor);
            effect.Parameters["WireFrameBaseColor"].SetValue(setting.WireFrameBaseColor);
            effect.Parameters["WireFrameShadowColor"].SetValue(setting.WireFrameShadowColor);

            effect.Parameters["VSM_Intensity"].SetValue(MathHelper.Lerp(0.0001f, 1.2f, setting.VSM_Intensity));
            effect.Parameters["RIM_Intensity"].SetValue(MathHelper.Lerp(0.0001f, 5f, setting.RIM_Intensity));
            effect.Parameters["RIM_Size"].SetValue(MathHelper.Lerp(8f, 1.5f, setting.RIM_Size));
            effect.Parameters["Specular_Intensity"].SetValue(MathHelper.Lerp(0f, 1.2f, setting.Specular_Intensity));
            effect.Parameters["Specular_Size"].SetValue(MathHelper.Lerp(500, 0f, setting.Specular_Size));
            effect.Parameters["Specular_Offset"].SetValue(MathHelper.Lerp(-1f, 1f, setting.SpecularOffset));
            effect.Parameters["EnvMap_Intensity"].SetValue(MathHelper.Lerp(0f, 1.2f, setting.SpecularEnvMapIntensity));
        }

        /// <summary>
        /// カメラの値を設定する
        /// </summary>
        public static void SetCameraData(ShaderMakeProjectionType type, Matrix view, Matrix projection, Vector3 cameraPos, float aspect, CameraTagData cameraData, Vector3 fakePerCenter)
        {
            foreach (Effect effect in sceneEffects)
            {
                effect.Parameters["MakeProjectionType"].SetValue((int)type);
                effect.Parameters["View"].SetValue(view);
                effect.Parameters["Projection"].SetValue(projection);
                effect.Parameters["CameraPosition"].SetValue(cameraPos);
                effect.Parameters["ViewportRatio"].SetValue(aspect);
                if (cameraData != null)
                {
                    effect.Parameters["FakePers_Start"].SetValue(cameraData._FakePers_Start);
                    effect.Parameters["FakePers_End"].SetValue(cameraData._FakePers_End);
                    effect.Parameters["FakePers_StartFOV"].SetValue(MathHelper.ToRadians(cameraData._FakePers_StartFOV));
                    effect.Parameters["FakePers_EndFOV"].SetValue(MathHelper.ToRadians(cameraData._FakePers_EndFOV));
                    effect.Parameters["FakePers_Center"].SetValue(fakePerCenter);
                    effect.Parameters["RealPers_Far"].SetValue(cameraData._RealPers_Far);
                    effect.Parameters["RealPers_Range"].SetValue(cameraData._RealPers_Range);
                    effect.Parameters["LensPers_Range"].SetValue(MathHelper.ToRadians(cameraData._LensPers_Range));
                }
            }
        }

        /// <summary>
        /// メインライトと影(シャドウマップ)の値を設定する
        /// </summary>
        public static void SetLightData()
        {
            //描画するモデルが無いときは原点の半径100の球を収める
            ModelPosition[] noModel = { new ModelPosition() { Radius = 100 } };
            foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
            {
                if (o.type == PropertyWindowType.MODEL && o.ObjectDrawFlg && o.modelPosition.Radius != float.MinValue)
                {
                    noModel = null;
                }
            }

            Vector3 lightDir = Interface.Properties.Settings.Default.MainLightDir;
            Matrix lightView, lightProjection;
            Vector3 lightTarget, lightPosition;
            float lightFar;
            ModelPosition.GetOrthographicProjection(out lightView, out lightProjection, out lightTarget, out lightPosition, out lightFar, lightDir, noModel);

            foreach (Effect effect in sceneEffects)
            {
                effect.Parameters["LightView"].SetValue(lightView);
                effect.Parameters["LightProjection"].SetValue(lightProjection);
                effect.Parameters["LightPosition"].SetValue(lightPosition);
                effect.Parameters["LightMaxFar"].SetValue(lightFar);
                effect.Parameters["LightDir"].SetValue(-Vector3.Normalize(lightDir));
            }
        }

        /// <summary>
        /// 描画するモデルの値を設定する
        /// </summary>
        public static void SetModelData(UC_ObjectListNode o)
        {
            SetWorld(modelEffect, o.boneMat, o.worldMatrix, false);
            modelEffect.Parameters["ModelCenter"].SetValue(o.modelPosition.Center);
            modelEffect.Parameters["ModelRadius"].SetValue(o.modelPosition.Radius);

            //選択中のモデルがあるときは選択していないモデルを暗くする
            float bright = (EffectAdmin.AllBrightFlg || o.IsSelected) ? 1f : Interface.Properties.Settings.Default.NonSelectModelBright;
            modelEffect.Parameters["BaseColor"].SetValue(EffectAdmin.baseColor * bright);
        }

        /// <summary>
        /// ミニビューに描画するモデルとカメラの値を設定する
        /// </summary>
        public static void SetMiniViewData(UC_ObjectListNode o, Matrix view, Matrix projection)
        {
            SetModelData(o);
            modelEffect.Parameters["MakeProjectionType"].SetValue((int)ShaderMakeProjectionType.NORMAL);
            Contents.boxEffect.Parameters["MakeProjectionType"].SetValue((int)ShaderMakeProjectionType.NORMAL);
            modelEffect.Parameters["View"].SetValue(view);
            modelEffect.Parameters["Projection"].SetValue(projection);
        }

        public static void SetHandData(Matrix[] bones, Matrix world, bool miniWorldFlg)
        {
            SetWorld(modelEffect, bones, world, miniWorldFlg);
        }

        public static void SetFootData(Matrix[] bones, Matrix world, bool miniWorldFlg)
        {
            SetWorld(modelEffect, bones, world, miniWorldFlg);
        }

        /// <summary>
        /// ボックス・インポートモデル・簡易モデルのワールド行列を設定する
        /// </summary>
        public static void SetBoxEffect(Matrix world, bool miniWorldFlg)
        {
            SetWorld(Contents.boxEffect, null, world, miniWorldFlg);
        }

        /// <summary>
        /// ボックスシェーダーで描くモデルの色と影の色を設定する
        /// </summary>
        public static void SetImportModelEffect(Vector3 color, Vector3 shadowColor)
        {
            Contents.boxEffect.Parameters["ImportModelColor"].SetValue(color);
            Contents.boxEffect.Parameters["ImportModelShadowColor"].SetValue(shadowColor);
        }

        /// <summary>
        /// スケッチタグのテクスチャを設定する
        /// </summary>
        public static void SetUVtexture(Texture2D texture)
        {
            modelEffect.Parameters["UVTexture"].SetValue(texture);
        }

        private static void SetWorld(Effect effect, Matrix[] bones, Matrix world, bool miniWorldFlg)
        {
            if (bones != null)
            {
                effect.Parameters["Bones"].SetValue(bones);
            }
            effect.Parameters["World"].SetValue(world);
            if (miniWorldFlg)
            {
                effect.Parameters["View"].SetValue(Manipulator.MiniView);
                effect.Parameters["Projection"].SetValue(Manipulator.MiniProjection);
            }
        }

        /// <summary>
        /// 影・AO・位置情報のテクスチャを素体の最終描画に設定する(反射の有無)
        /// </summary>
        public static void SetbaseModelEffect(RenderTargetNode renderTargetNode)
        {
            modelEffect.Parameters["ShadowTextureSingle"].SetValue(renderTargetNode.ShadowMap_single);
            modelEffect.Parameters["ShadowTexturePow"].SetValue(renderTargetNode.ShadowMap_pow);
            modelEffect.Parameters["mixInfoTexture"].SetValue(renderTargetNode.MixInfo);
        }

        /// <summary>
        /// 位置情報テクスチャへ書き込むときに前回のAOテクスチャを設定する
        /// </summary>
        public static void SetMixInfoPositionEffect(RenderTargetNode renderTargetNode)
        {
            foreach (Effect effect in new Effect[] { modelEffect, Ground.effect })
            {
                effect.Parameters["ssaoTexture1"].SetValue(renderTargetNode.GetRenderTarget_SSAO1());
                effect.Parameters["ssaoTexture2"].SetValue(renderTargetNode.GetRenderTarget_SSAO2());
            }
        }

        /// <summary>
        /// シャドウマップのぼかしの値を設定する
        /// </summary>
        public static void SetGaussEffect(RenderTarget2D renderTarget)
        {
            Contents.gaussEffect.Parameters["TexelSize"].SetValue(new Vector2(1f / renderTarget.Width, 1f / renderTarget.Height));
        }

        /// <summary>
        /// AOの計算で毎回変わらない値を設定する
        /// </summary>
        public static void SetSSAOEffectOnce(RenderTargetNode renderTargetNode)
        {
            Contents.ssaoEffect.Parameters["PositionTexture_x"].SetValue(renderTargetNode.Position_x);
            Contents.ssaoEffect.Parameters["PositionTexture_y"].SetValue(renderTargetNode.Position_y);
            Contents.ssaoEffect.Parameters["PositionTexture_z"].SetValue(renderTargetNode.Position_z);
            Contents.ssaoEffect.Parameters["ScreenSize"].SetValue(new Vector2(renderTargetNode.viewport.Width, renderTargetNode.viewport.Height));
        }

        /// <summary>
        /// AOの計算1回ごとに前回の結果とサンプリング位置のずらしを設定する
        /// </summary>
        public static void SetSSAOEffectLoop(RenderTargetNode renderTargetNode)
        {
            Contents.ssaoEffect.Parameters["BeforeTexture"].SetValue(renderTargetNode.GetRenderTarget_SSAOBefore());
            Contents.ssaoEffect.Parameters["RandomOffset"].SetValue(new Vector2((float)random.NextDouble(), (float)random.NextDouble()));
        }

        /// <summary>
        /// ポストエフェクト(輪郭線・ぼかし)のテクニックを選ぶ
        /// </summary>
        public static void SetPostEffectTechniques()
        {
            Contents.postprocessEffect.CurrentTechnique = Contents.postprocessEffect.Techniques[Interface.Properties.Settings.Default.GroundBlurEffectFlg ? "PostprocessGroundBlur" : "Postprocess"];
        }

        public static void SetpostprocessEffect(RenderTargetNode renderTargetNode)
        {
            Contents.postprocessEffect.Parameters["mixInfoTexture"].SetValue(renderTargetNode.MixInfo);
            Contents.postprocessEffect.Parameters["ScreenSize"].SetValue(new Vector2(renderTargetNode.viewport.Width, renderTargetNode.viewport.Height));
        }

        public static void SetEasyShadowpostprocessEffect(RenderTargetNode renderTargetNode)
        {
            Contents.easyShadowPostEffect.Parameters["EasyShadowAlpha"].SetValue(Interface.Properties.Settings.Default.EasyShadowAlpha);
            Contents.easyShadowPostEffect.Parameters["ScreenSize"].SetValue(new Vector2(renderTargetNode.viewport.Width, renderTargetNode.viewport.Height));
        }
    }
}
