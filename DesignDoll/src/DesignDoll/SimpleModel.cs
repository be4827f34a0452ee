/*
 * Draws a simplified figure for one object node when the simple-mode check box is ticked. Bone
 * positions from o.AfterScaleOffsetReverseTransform feed SetLine, which fills a shared static
 * vertex array with eight limb chains of ten short segments each. These are drawn as one line list
 * under the node's world matrix. Pieces of Contents.SimpleModel are then drawn at matrices from
 * getBoneWorldMatrix, with the effect technique picked from the mini-world, shadow, silhouette and
 * custom-camera flags in that priority. In left/right shadow mode with the light reversed, Draw
 * returns before drawing anything.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DesignDoll
{
    class SimpleModel
    {
        /// <summary>
        /// Reused across calls and shared by every node drawn; it is allocated once with
        /// LineCliperCount * 2 entries and never resized.
        /// </summary>
        static VertexPositionColor[] vertices;

        public static void Draw(UC_ObjectListNode o, XNAObject.MainGraphicDeviceDrawType drawType, bool miniWorldFlg, bool shadowFlg)
        {
            if (Interface.MainWindow.window.SimpleModeCheckBox.IsChecked == true)
            {
                // Worked out before either technique choice so both use the same value; it can
                // only be true for the custom camera draw type.
                bool isCustomSilhouette = drawType == XNAObject.MainGraphicDeviceDrawType.CUSTOMCAMERA && CustomCamera.ShaderChangeFlg;

                // Only the translation of each bone transform is used: three bones per limb form a
                // two-segment chain from root through tip to wrist or foot tip.
                Vector3 leftArmRoot = o.AfterScaleOffsetReverseTransform[10].Translation;
                Vector3 leftArmTip = o.AfterScaleOffsetReverseTransform[11].Translation;
                Vector3 leftArmWristTip = o.AfterScaleOffsetReverseTransform[12].Translation;
                Vector3 rightArmRoot = o.AfterScaleOffsetReverseTransform[19].Translation;
                Vector3 rightArmTip = o.AfterScaleOffsetReverseTransform[20].Translation;
                Vector3 rightArmWristTip = o.AfterScaleOffsetReverseTransform[21].Translation;
                Vector3 leftLegRoot = o.AfterScaleOffsetReverseTransform[15].Translation;
                Vector3 leftLegTip = o.AfterScaleOffsetReverseTransform[16].Translation;
                Vector3 leftLegFootTip = o.AfterScaleOffsetReverseTransform[17].Translation;
                Vector3 rightLegRoot = o.AfterScaleOffsetReverseTransform[23].Translation;
                Vector3 rightLegTip = o.AfterScaleOffsetReverseTransform[24].Translation;
                Vector3 rightLegFootTip = o.AfterScaleOffsetReverseTransform[25].Translation;

                // Eight chains of 10 segments each give 8 × 10 = 80 lines, or 160 vertices, and
                // this count is also the primitive count passed to DrawUserPrimitives.
                int LineCliperCount = 80;

                if (vertices == null)
                {
                    vertices = new VertexPositionColor[LineCliperCount * 2];
                }

                // Every vertex is reset to the origin in black on each call; SetLine only writes
                // positions, so this is what keeps every line black.
                for (int i = 0; i < vertices.Length; i++)
                {
                    vertices[i] = new VertexPositionColor(Vector3.Zero, Color.Black);
                }



                // Running write index shared by the SetLine calls; after the eight calls it is
                // 160, exactly the array length.
                int addVertexCount = 0;

                SetLine(vertices, ref addVertexCount, leftArmRoot, leftArmTip);
                SetLine(vertices, ref addVertexCount, leftArmTip, leftArmWristTip);
                SetLine(vertices, ref addVertexCount, rightArmRoot, rightArmTip);
                SetLine(vertices, ref addVertexCount, rightArmTip, rightArmWristTip);
                SetLine(vertices, ref addVertexCount, leftLegRoot, leftLegTip);
                SetLine(vertices, ref addVertexCount, leftLegTip, leftLegFootTip);
                SetLine(vertices, ref addVertexCount, rightLegRoot, rightLegTip);
                SetLine(vertices, ref addVertexCount, rightLegTip, rightLegFootTip);

                //Xnaの処理

                if (miniWorldFlg)//ミニチュアワールドのシェーダに切り替える
                {
                    // Mini world wins over every other flag; shadow, silhouette and the
                    // custom-camera range shader are checked after it in that order, and
                    // LineShader is the fallback for the limb lines.
                    Contents.boxEffect.CurrentTechnique = Contents.boxEffect.Techniques["Mini"];
                }
                else if (shadowFlg)//影のシェーダに切り替える
                {
                    if (Interface.Properties.Settings.Default.EasyShadowDirFlg)//左右
                    {
                        //左右影では左右反転時に描かない
                        //---後ろシルエットのシェーダを選択
                        if (Interface.MainWindow.window.LightReverseFlg)
                        {
                            // Returning here skips the limb lines and all body pieces for this
                            // node.
                            return;
                        }

                        Contents.boxEffect.CurrentTechnique = Contents.boxEffect.Techniques["EasyLightShadow"];
                    }
                    else
                    {
                        Contents.boxEffect.CurrentTechnique = Contents.boxEffect.Techniques["EasyShadow"];
                    }
                }
                else if (EffectAdmin.GetSilhouetteFlg(drawType))//シルエット表示
                {
                    Contents.boxEffect.CurrentTechnique = Contents.boxEffect.Techniques["ImportSilhouetteShader"];
                }
                else if (isCustomSilhouette)
                {
                    Contents.boxEffect.CurrentTechnique = Contents.boxEffect.Techniques["LengthRangeShader"];
                }
                else
                {
                    Contents.boxEffect.CurrentTechnique = Contents.boxEffect.Techniques["LineShader"];
                }

                // Both vector arguments are zeroed for the line pass; the body pieces below set
                // their own values.
                EffectParameterAdmin.SetImportModelEffect(Vector3.Zero, Vector3.Zero);

                EffectParameterAdmin.SetBoxEffect(o.worldMatrix, false);//アルファに0がセットされる。元の値を入れることでこれ以降のXNAの描画の見た目は変わらない
                Contents.boxEffect.CurrentTechnique.Passes[0].Apply();
                // Draws all 80 segments in one call from the user array; the positions are
                // node-local and are placed by the world matrix given to SetBoxEffect just above.
                Interface.MainWindow.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, vertices, 0, LineCliperCount);

                // Same priority as the first selection, except the fallback is SimpleModelShader
                // for the solid pieces instead of LineShader.
                if (miniWorldFlg)//ミニチュアワールドのシェーダに切り替える
                {
                    Contents.boxEffect.CurrentTechnique = Contents.boxEffect.Techniques["Mini"];
                }
                else if (shadowFlg)//影のシェーダに切り替える
                {
                    if (Interface.Properties.Settings.Default.EasyShadowDirFlg)//左右
                    {
                        //左右影では左右反転時に描かない
                        //---後ろシルエットのシェーダを選択
                        if (Interface.MainWindow.window.LightReverseFlg)
                        {
                            return;
                        }
                        Contents.boxEffect.CurrentTechnique = Contents.boxEffect.Techniques["EasyLightShadow"];
                    }
                    else
                    {
                        Contents.boxEffect.CurrentTechnique = Contents.boxEffect.Techniques["EasyShadow"];
                    }
                }
                else if (EffectAdmin.GetSilhouetteFlg(drawType))//シルエット表示
                {
                    Contents.boxEffect.CurrentTechnique = Contents.boxEffect.Techniques["ImportSilhouetteShader"];
                }
                else if (isCustomSilhouette)
                {
                    Contents.boxEffect.CurrentTechnique = Contents.boxEffect.Techniques["LengthRangeShader"];
                }
                else
                {
                    Contents.boxEffect.CurrentTechnique = Contents.boxEffect.Techniques["SimpleModelShader"];
                }

                EffectParameterAdmin.SetImportModelEffect(Vector3.Zero, Vector3.Zero);

                //枝
                //--直線的な枝・・・ボディ
                //--直線的な枝・・・あご
                //--直線的な枝・・・頭
                //--直線的な枝・・・体


                //--直線的な枝・・・ボディ
                EffectParameterAdmin.SetBoxEffect(getBoneWorldMatrix(o, 10, true), miniWorldFlg);
                // Mesh 3 is drawn six times with a uniform scale, at bones 10, 11, 15, 16, 20 and
                // 24; bones 11 and 16 use 0.7 of the averaged bone scale.
                Contents.SimpleModel.Meshes[3].Draw();
                EffectParameterAdmin.SetBoxEffect(getBoneWorldMatrix(o, 11, true, 0.7f), miniWorldFlg);
                Contents.SimpleModel.Meshes[3].Draw();
                EffectParameterAdmin.SetBoxEffect(getBoneWorldMatrix(o, 15, true), miniWorldFlg);
                Contents.SimpleModel.Meshes[3].Draw();

                EffectParameterAdmin.SetBoxEffect(getBoneWorldMatrix(o, 16, true, 0.7f), miniWorldFlg);
                Contents.SimpleModel.Meshes[3].Draw();
                EffectParameterAdmin.SetBoxEffect(getBoneWorldMatrix(o, 20, true), miniWorldFlg);
                Contents.SimpleModel.Meshes[3].Draw();
                EffectParameterAdmin.SetBoxEffect(getBoneWorldMatrix(o, 24, true), miniWorldFlg);
                Contents.SimpleModel.Meshes[3].Draw();

                //--直線的な枝・・・あご
                EffectParameterAdmin.SetImportModelEffect(Vector3.One, Vector3.One * 0.8f);
                // From here the pieces use the bone's full per-axis scale instead of an average,
                // and meshes 0, 1 and 2 each sit on one bone (7, 4 and 1).
                EffectParameterAdmin.SetBoxEffect(getBoneWorldMatrix(o, 7, false), miniWorldFlg);
                Contents.SimpleModel.Meshes[0].Draw();

                //--直線的な枝・・・頭
                EffectParameterAdmin.SetBoxEffect(getBoneWorldMatrix(o, 4, false), miniWorldFlg);
                Contents.SimpleModel.Meshes[1].Draw();

                //--直線的な枝・・・体
                EffectParameterAdmin.SetBoxEffect(getBoneWorldMatrix(o, 1, false), miniWorldFlg);
                Contents.SimpleModel.Meshes[2].Draw();

                // Second pass for jaw, head and body: meshes 4 to 6 go at the same bone matrices
                // as meshes 0 to 2, with both effect vectors at 0.2 and clockwise faces culled;
                // the mini world skips it.
                if (!miniWorldFlg)
                {
                    Interface.MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullClockwiseFaceMode;//ラスタライザを裏回しに変更

                    EffectParameterAdmin.SetImportModelEffect(Vector3.One * 0.2f, Vector3.One * 0.2f);

                    EffectParameterAdmin.SetBoxEffect(getBoneWorldMatrix(o, 7, false), miniWorldFlg);
                    Contents.SimpleModel.Meshes[4].Draw();
                    EffectParameterAdmin.SetBoxEffect(getBoneWorldMatrix(o, 4, false), miniWorldFlg);
                    Contents.SimpleModel.Meshes[5].Draw();
                    EffectParameterAdmin.SetBoxEffect(getBoneWorldMatrix(o, 1, false), miniWorldFlg);
                    Contents.SimpleModel.Meshes[6].Draw();

                    // Restores counterclockwise culling so later draws on the shared device are
                    // not affected by the switch above.
                    Interface.MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullCounterClockwiseFaceMode;//ラスタライザを戻す
                }
            }
        }

        /// <summary>
        /// Builds a piece's world matrix as scale, then rotation, then translation, in XNA's
        /// row-vector order. The position is the bone's local translation carried through
        /// o.worldMatrix, while the rotation combines o.worldRot with the bone's own rotation, so
        /// any scale in o.worldMatrix moves the piece but does not resize it. Example: scaleData
        /// (1, 2, 3) with scaleOffset 0.7 gives a uniform (1 + 2 + 3) / 3 × 0.7 = 1.4 when
        /// normalized, or (0.7, 1.4, 2.1) when not.
        /// </summary>
        private static Matrix getBoneWorldMatrix(UC_ObjectListNode o, int bone, bool scaleNormalizeFlg, float scaleOffset = 1)
        {
            Vector3 p = Vector3.Transform(o.AfterScaleOffsetReverseTransform[bone].Translation, o.worldMatrix);
            if (scaleNormalizeFlg)
            {
                return Matrix.CreateScale((o.scaleData[bone].X + o.scaleData[bone].Y + o.scaleData[bone].Z) / 3 * scaleOffset)
                    * Matrix.CreateFromQuaternion(o.worldRot * o.AfterScaleOffsetReverseTransform[bone].Rotation)
                    * Matrix.CreateTranslation(p);
            }
            else
            {
                return Matrix.CreateScale(o.scaleData[bone] * scaleOffset)
                    * Matrix.CreateFromQuaternion(o.worldRot * o.AfterScaleOffsetReverseTransform[bone].Rotation)
                    * Matrix.CreateTranslation(p);
            }
        }

        /// <summary>
        /// Splits the segment from st to ed into ten equal lines written as 20 vertices from
        /// addVertexCount, which ends 20 higher. Example: st (0,0,0) and ed (10,0,0) give dis
        /// (1,0,0) and the pairs 0→1, 1→2 … 9→10. Each inner point is written twice, once as an end
        /// and once as the next start, because LineList takes separate pairs.
        /// </summary>
        private static void SetLine(VertexPositionColor[] vertices, ref int addVertexCount,Vector3 st,Vector3 ed)
        {
            Vector3 dis = (ed - st) * 0.1f;
            for (int i = 0; i < 10; i++)
            {
                vertices[addVertexCount].Position = (st+dis * i);
                addVertexCount++;
                vertices[addVertexCount].Position = (st + dis * (i+1));
                addVertexCount++;
            }
        }
    }
}
