using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using eldalio.Operations;

namespace eldalio.Misc.Obj
{
	/** Class for loading The wavefront Obj 3d object format */
	public class ObjLoader : SimpleOperation<IObjLoader>, IObjLoader
	{
		/* how much loading objs contributes to progress */
		const float progressWorth_ObjFile = .75f;
		/* how much loading mtls contributes to progress */
		const float progressWorth_MtlFile = .2f;
		
		/* The max amount of lines that should be loaded each frame. Large files decrease this amount to load over multiple frames.
		 * Set to 0 to load the entire file on one frame. */
		public int LinesPerFrame = 1000;
		/* How the loader should convert raw vertices into RHS Unity coordinates */
		public bool LHS = ObjParser.LHSIsDefault;
		/* Whether Game Objects are activated after they are loaded */
		public bool ActiveGameObjects = true;
		
		/** PRIVATE VARS */
		/* the loaded Obj Containers */
		iLoadedObjContainer[] loadedObjs;
		/* material that is used when loaded mtl is not found */
		Material defaultMat;
		/* optional delegate to use when generating material. When null, relies on OBJResources singleton. */
		GenerateMaterialDelegate generateMtlFactoryCB;


		public iLoadedObjContainer[] LoadedObjs
		{
			get
			{
				return loadedObjs;
			}
		}


		public GenerateMaterialDelegate GenerateMtlFactoryCB
		{
			set
			{
				generateMtlFactoryCB = value;
			}
		}


		#region Static Constructors
		
		/** Create a ObjLoader to load an Obj or Obj and Mtl file provided by a single filepath.
		 * 
		 * The Mtl file associated with the Obj will be found programmatically, We can only specify a default mtl to use
		 * when the associated mtl file does not exist.
		 * 
		 * Spawned Materials can be modified through the OBJResources singleton, or assigning a GenerateMaterialDelegate
		 * on the returned ObjLoader */
		public static ObjLoader LoaderForFilepath(string objFilepath)
		{
			return CreateLoaderForFilepath(objFilepath, null, null);
		}
		public static ObjLoader LoaderForFilepath(string objFilepath, Material wDefaultMat)
		{
			return CreateLoaderForFilepath(objFilepath, null, wDefaultMat);
		}


		/** Create a ObjLoader to load an Obj and Mtl file where the Obj file is provided by a single filepath and the Mtl file provided by it's filepath.
		 * 
		 * Spawned Materials can be modified through the OBJResources singleton, or assigning a GenerateMaterialDelegate
		 * on the returned ObjLoader */
		public static ObjLoader LoaderForFilepath(string objFilepath, string mtlFilepath)
		{
			// A null mtl path becomes a null list, which triggers discovery of mtllib entries from
			// the obj.
			return CreateLoaderForFilepath(objFilepath, mtlFilepath != null ? new string[] {mtlFilepath} : null, null);
		}
		public static ObjLoader LoaderForFilepath(string objFilepath, string mtlFilepath, Material wDefaultMat)
		{
			return CreateLoaderForFilepath(objFilepath, mtlFilepath != null ? new string[] {mtlFilepath} : null, wDefaultMat);
		}


		/** Create a ObjLoader to load an Obj and Mtl file where the Obj file is provided by a single filepath and the Mtl file provided by multiple filepaths.
		 * 
		 * Spawned Materials can be modified through the OBJResources singleton, or assigning a GenerateMaterialDelegate
		 * on the returned ObjLoader
		 * 
		 * NOTE: if an Obj file requires a material and it is not included in the specified Mtl files and no default is
		 * provided, the resulting GameObject will use Unity's default material.
		 * */
		/* If multiple Mtl files that contain materials of the same name are used, Only the most recent is used. */
		public static ObjLoader LoaderForFilepath(string objFilepath, IEnumerable<string> mtlFilepaths)
		{
			return CreateLoaderForFilepath(objFilepath, mtlFilepaths, null);
		}
		public static ObjLoader LoaderForFilepath(string objFilepath, IEnumerable<string> mtlFilepaths, Material wDefaultMat)
		{
			return CreateLoaderForFilepath(objFilepath, mtlFilepaths, wDefaultMat);
		}


		/** Create a ObjLoader to load an Obj file with string text in obj format.
		 * 
		 * Spawned Materials can be modified through the OBJResources singleton, or assigning a GenerateMaterialDelegate
		 * on the returned ObjLoader */
		public static ObjLoader LoaderForText(string objText)
		{
			return CreateLoaderForText(objText, null, null, null, null);
		}


		/** Create a ObjLoader to load an Obj file with both the Obj and Mtl file text provided.
		 * 
		 * Spawned Materials can be modified through the OBJResources singleton, or assigning a GenerateMaterialDelegate
		 * on the returned ObjLoader */
		public static ObjLoader LoaderForText(string objText, string mtlText)
		{
			return CreateLoaderForText(objText, mtlText, null, null, null);
		}
		/* Texture filenames located in the mtl file will be found in the data directory provided. If no data directory is provided, Unity
		 * will attempt to find the Texture through the assets folder, user's folder assigners the MainTex of materials, etc. */
		public static ObjLoader LoaderForText(string objText, string mtlText, string objDir)
		{
			return CreateLoaderForText(objText, mtlText, objDir, null, null);
		}
		/* uses the given default material when a material cannot be generated */
		public static ObjLoader LoaderForText(string objText, string mtlText, string objDir, Material wDefaultMat)
		{
			return CreateLoaderForText(objText, mtlText, objDir, null, wDefaultMat);
		}


		/** Create a ObjLoader to load an Obj file with the Obj and Mtl file text provided. Optionally use textures for materials.
		 * 
		 * Spawned Materials can be modified through the OBJResources singleton, or assigning a GenerateMaterialDelegate
		 * on the returned ObjLoader */
		public static ObjLoader LoaderForText(string objText, string mtlText, Texture[] textures)
		{
			return CreateLoaderForText(objText, mtlText, null, textures, null);
		}
		/* uses the given default material when a material cannot be generated */
		public static ObjLoader LoaderForText(string objText, string mtlText, Texture[] textures, Material wDefaultMat)
		{
			return CreateLoaderForText(objText, mtlText, null, textures, wDefaultMat);
		}
		#endregion /* Static Constructors */


		#region Static Constuctor Helpers
		static ObjLoader CreateLoaderForFilepath(string objFilepath, IEnumerable<string> mtlFilepaths, Material wDefaultMat)
		{
			ObjLoader l = new ObjLoader();
			l.defaultMat = wDefaultMat;
			// The iterator body does not run until the first MoveNext. A missing path therefore
			// throws on the first step of the operation, not inside this factory.
			l.curOp = l.LoadFromFilePathOperation(objFilepath, mtlFilepaths);
			return l;
		}
		
		static ObjLoader CreateLoaderForText(string objText, string mtlText, string objDir, Texture[] textures, Material wDefaultMat)
		{
			ObjLoader l = new ObjLoader();
			l.defaultMat = wDefaultMat;
			// As with file loading, the empty-text check is deferred to the first step of the
			// operation.
			l.curOp = l.LoadFromTextOperation(objText, mtlText, objDir, textures);
			return l;
		}
		#endregion /* Static Constructor Helpers */


		#region Operations
		IEnumerator LoadFromTextOperation(string objText, string mtlText, string objDir, Texture[] textures)
		{
			if (String.IsNullOrEmpty(objText))
			{
				throw new Exception("No Obj data was provided");
			}
			
			/* find mtl filenames */
			if ((mtlText == null) && !String.IsNullOrEmpty(objDir))
			{
				IEnumerable<string> mtlFileNames = null;
				IEnumerator mtlOp = ObjParser.ParseObjForMtlFilenamesEnumerator(objText, delegate(IEnumerable<string> cb) { mtlFileNames = cb; }, LinesPerFrame);
				while (mtlOp.MoveNext())
				{
					// Yielded values here are only step markers. Progress is reported through
					// curProgress.
					yield return false;
				}

				/* load contents of all */
				StringBuilder combinedMtlText = new StringBuilder();
				// mtlFileNames is set by the callback during the enumeration above.
				foreach (string mtlFileName in mtlFileNames)
				{
					mtlOp = ReadFileIntoString(String.Format("{0}/{1}", objDir, mtlFileName), combinedMtlText);
					while (mtlOp.MoveNext())
					{
						yield return false;
					}
				}
				
				mtlText = combinedMtlText.ToString();
				combinedMtlText = null;
				mtlOp = null;
			}
			// The mtl reader is never built over null. Empty text simply yields no materials.
			if (mtlText == null)
			{
				mtlText = String.Empty;
			}
			
			/* parse obj and mtl */
			IEnumerable<IObj> objs = null;
			IEnumerable<IObjMtl> mtls = null;
			IEnumerator parseOp = ParseOperation(new StringReader(objText), new StringReader(mtlText),
			                                     delegate(IEnumerable<IObj> cb_obj) { objs = cb_obj; },
			                                     delegate(IEnumerable<IObjMtl> cb_mtl) { mtls = cb_mtl; });
			while (parseOp.MoveNext())
			{
				yield return false;
			}
			
			/* find texture names */
			if ((textures == null) && !String.IsNullOrEmpty(mtlText) && !String.IsNullOrEmpty(objDir))
			{
				IEnumerable<string> texNames = null;
				IEnumerator texOp = ObjParser.ParseMtlForTexFilenamesEnumerator(mtlText, delegate(IEnumerable<string> cb_tn) { texNames = cb_tn; }, LinesPerFrame);
				while (texOp.MoveNext())
				{
					yield return false;
				}
			
				
				texOp = LoadTexturesFromObjDirectory(texNames, objDir, delegate(Texture[] foundTextures) { textures = foundTextures; });
				while (texOp.MoveNext())
				{
					yield return false;
				}
			}
			
			IEnumerator createOp = CreateGameObjectsOperation(objs, mtls, textures);
			while (createOp.MoveNext())
			{
				yield return false;
			}
		}


		IEnumerator LoadFromFilePathOperation(string objFilepath, IEnumerable<string> mtlFilepaths)
		{
			if (String.IsNullOrEmpty(objFilepath))
			{
				throw new Exception("No path was provided");
			}
			
			StreamReader objText = null;
			TextReader mtlText = null;
			List<string> fndMtlFilepaths = null;
			IEnumerable<IObj> objs = null;
			IEnumerable<IObjMtl> mtls = null;
			Texture[] textures = null;
			
			/* define a path to objs standard location for texture */
			string objDir = Path.GetDirectoryName(objFilepath);
			
			objText = new StreamReader(objFilepath);
			
			IEnumerator op = ParseOperation(objText,
			                                delegate (IEnumerable<IObj> cb_obj) { objs = cb_obj; },
			                                delegate (float p) { curProgress = p * progressWorth_ObjFile; });
			while (op.MoveNext())
			{
				yield return false;
			}
			
			// A null list means the mtllib names found in the obj are resolved against its
			// directory. A non-null empty list loads no materials.
			if (mtlFilepaths == null)
			{
				/* load the required mtl */
				fndMtlFilepaths = new List<string>();
				foreach (IObj o in objs)
				{
					if (o == null)
						continue;
					string[] fndLibNames = o.MtlLibFilenames;
					if (fndLibNames == null)
						continue;
					if (fndLibNames.Length <= 0)
						continue;

					// Relative mtllib names are joined to the obj directory with '/'.
					string dirPrefix = !String.IsNullOrEmpty(objDir) ? objDir + '/' : string.Empty;
					for (int fndLibNamesIdx = 0; fndLibNamesIdx < fndLibNames.Length; ++fndLibNamesIdx)
					{
						string fndLibName = fndLibNames[fndLibNamesIdx];
						if (String.IsNullOrEmpty(fndLibName))
							continue;

						/* fix relative name */
						fndLibName = dirPrefix + fndLibName;

						/* don't add pre-existing */
						if (fndMtlFilepaths.Contains(fndLibName))
							continue;

						fndMtlFilepaths.Add(fndLibName);
					}
				}
			}
			else
			{
				/* provided by user */
				fndMtlFilepaths = new List<string>(mtlFilepaths);

				/* remove duplicates, However, retain the last occurences of each duplicate entry */
				for (int fmtlFilepathsIdx = 0; fmtlFilepathsIdx < fndMtlFilepaths.Count; ++fmtlFilepathsIdx)
				{
					// Keeps each path at its first position and removes every later copy. For
					// example [a, b, a, c, b] becomes [a, b, c].
					for (int lastFoundIndex = fndMtlFilepaths.LastIndexOf(fndMtlFilepaths[fmtlFilepathsIdx]);
					     lastFoundIndex != fmtlFilepathsIdx;
					     lastFoundIndex = fndMtlFilepaths.LastIndexOf(fndMtlFilepaths[fmtlFilepathsIdx]))
					{
						fndMtlFilepaths.RemoveAt(lastFoundIndex);
					}
				}
			}
			
			// Several files are concatenated into one text and parsed once. A single file is
			// streamed directly. With none, mtls stays null, so no textures are loaded.
			if (fndMtlFilepaths.Count > 1)
			{
				StringBuilder sb = new StringBuilder();
				/* since the files might contain duplicate material names, we cant safely attach them without
				 * worrying of mess ups (without doing 2 passes instead of one, anyway */
				for (int filesIdx = 0; filesIdx < fndMtlFilepaths.Count; ++filesIdx)
				{
					string mtlFileName = fndMtlFilepaths[filesIdx];
					if (String.IsNullOrEmpty(mtlFileName))
						continue;
					
					op = ReadFileIntoString(mtlFileName, sb);
					while (op.MoveNext())
					{
						yield return false;
					}
				}

				mtlText = new StringReader(sb.ToString());
				sb = null;
			}
			else if (fndMtlFilepaths.Count == 1)
			{
				mtlText = new StreamReader(fndMtlFilepaths[0]);
			}
			else
			{
				mtlText = null;
			}
			
			if (mtlText != null)
			{
				op = ParseOperation(mtlText,
				                    delegate (IEnumerable<IObjMtl> cb_mtl) { mtls = cb_mtl; },
				                    delegate (float p) { curProgress = progressWorth_ObjFile + p * progressWorth_MtlFile; });
				while (op.MoveNext())
				{
					yield return false;
				}
			}

			// Textures are fetched only for materials the loaded objs actually use, not for every
			// material in the mtl text.
			if (mtls != null)
			{
				/* find the textures of the Materials that are relevant for the loaded Obj */
				IObjMtl[] relavantMtls = objs.FindUsedMtls<IObj, IObjMtl>(mtls);
				
				op = LoadTexturesFromObjDirectory(relavantMtls.FindAllUsedTextureNames<IObjMtl>(),
				                                  objDir,
				                                  delegate(Texture[] foundTextures) { textures = foundTextures; });
				while (op.MoveNext())
				{
					yield return false;
				}
			}

			op = CreateGameObjectsOperation(objs, mtls, textures);
			while (op.MoveNext())
			{
				yield return false;
			}
		}


		IEnumerator ParseOperation(TextReader objText, ObjParserCB<IEnumerable<IObj>> objCB, Action<float> progressCB)
		{
			IEnumerator loadOp = ObjParser.ParseObjEnumerator(objText, objCB, LHS, LinesPerFrame);
			while (loadOp.MoveNext())
			{
				// Any step value that is not a boxed float counts as 0 progress. The final 1.0 is
				// reported only after the parser finishes.
				float opProgress = ((loadOp.Current == null) || !(loadOp.Current is float)) ? 0.0f : ((float) loadOp.Current);
				progressCB.Invoke(opProgress);
				yield return false;
			}
			
			progressCB.Invoke(1.0f);
		}


		IEnumerator ParseOperation(TextReader mtlText, ObjParserCB<IEnumerable<IObjMtl>> mtlCB, Action<float> progressCB)
		{
			IEnumerator loadOp = ObjParser.ParseMtlEnumerator(mtlText, mtlCB, LinesPerFrame);
			while (loadOp.MoveNext())
			{
				float opProgress = ((loadOp.Current == null) || !(loadOp.Current is float)) ? 0.0f : ((float) loadOp.Current);
				progressCB.Invoke(opProgress);
				yield return false;
			}
			
			progressCB.Invoke(1.0f);
		}


		IEnumerator ParseOperation(TextReader objText, TextReader mtlText,
		                           ObjParserCB<IEnumerable<IObj>> objCB,
		                           ObjParserCB<IEnumerable<IObjMtl>> mtlCB)
		{
			IEnumerator loadOp = ParseOperation(objText,
			                                    objCB,
			                                    delegate (float p) { curProgress = p * progressWorth_ObjFile; });
			while (loadOp.MoveNext())
			{
				yield return false;
			}
			
			curProgress = progressWorth_ObjFile;
			
			if (mtlText != null)
			{
				loadOp = ParseOperation(mtlText,
				                        mtlCB,
				                        delegate (float p) { curProgress = progressWorth_ObjFile + p * progressWorth_MtlFile; });
				while (loadOp.MoveNext())
				{
					yield return false;
				}
			}

			// 0.95 is the end of the obj share (0.75) plus the mtl share (0.2). Only
			// CreateGameObjectsOperation moves progress to 1.0.
			curProgress = 0.95f;
		}


		/// <summary>
		/// Every GameObject is created within a single step, whatever LinesPerFrame is. When objs
		/// is null, loadedObjs becomes an empty array rather than null.
		/// </summary>
		IEnumerator CreateGameObjectsOperation(IEnumerable<IObj> objs, IEnumerable<IObjMtl> mtls, Texture[] textures)
		{
			List<iLoadedObjContainer> gos = new List<iLoadedObjContainer>();
			
			if (objs != null)
			{
				foreach (IObj o in objs)
				{
					if (o == null)
						continue;
					
					/* create background go */
					GameObject newGO = CreateBasicObjGO(o.ObjName);

					/* fetch mtls to use */
					List<IObjMtl> relMtls = new List<IObjMtl>();
					List<Material> createdMats = new List<Material>();
					
					string[] matNames = o.MtlNames;
					if ((matNames != null) && (matNames.Length > 0))
					{
						for (int matNamesIdx = 0; matNamesIdx < matNames.Length; ++matNamesIdx)
						{
							// A name with no matching material still adds entries to both lists.
							// This keeps createdMats and relMtls index-aligned with MtlNames.
							IObjMtl relevantMtlInfo = (mtls != null) ? mtls.FindMtl<IObjMtl>(matNames[matNamesIdx]) : null;
							
							if (relevantMtlInfo != null)
								relevantMtlInfo.AttachRelevantTextures(textures);
							
							Material mat = GenMaterial(relevantMtlInfo);
							createdMats.Add(mat);
							relMtls.Add(relevantMtlInfo);
						}
					}
					else
					{
						// With no material names, the renderer still gets one slot, holding null.
						createdMats.Add(null);
					}

					/* build out the new GO */
					GameObject backGO = newGO.GetComponent<MeshRenderer>().gameObject;
					backGO.GetComponent<MeshRenderer>().materials = createdMats.ToArray();
					backGO.GetComponent<MeshFilter>().mesh = o.Mesh;
					backGO.GetComponent<MeshFilter>().mesh.RecalculateBounds();
					
					newGO.SetActive(ActiveGameObjects);

					/* add to group of loaded gos */
					gos.Add(new LoadedObjInfo(newGO, o, relMtls.ToArray()));
				}
			}
			
			/* assign result */
			loadedObjs = gos.ToArray();
			
			/* operation is complete */
			curProgress = 1.0f;
			
			yield break;
		}


		IEnumerator ReadFileIntoString(string filepath, StringBuilder intoSB)
		{
			// With no target builder, the file is not opened at all.
			if (intoSB == null)
				yield break;
			
			StreamReader iStream = new StreamReader(filepath);
			
			int lineCounter = 0;
			while (iStream.Peek () > 0)
			{
				try
				{
					string curVal = iStream.ReadLine();
					
					// Every line is re-terminated with '\n'. Concatenated files therefore never
					// run into each other, and line endings become uniform.
					intoSB.Append(curVal + '\n');
				}
				catch (Exception ex)
				{
					// The stream is closed before the exception leaves, so a failed read does not
					// keep the file open.
					iStream.Close();
					throw ex;
				}
				
				/* lets not clog the framerate for no reason, right */
				if (LinesPerFrame > 0)
				{
					if (++lineCounter >= LinesPerFrame)
					{
						lineCounter = 0;
						yield return false;
					}
				}
			}
			
			iStream.Close();
		}
		#endregion /* Operations */


		#region Assembly Helpers
		static GameObject CreateBasicObjGO(string name)
		{
			GameObject g = new GameObject(name);
			g.AddComponent<MeshRenderer>();
			g.AddComponent<MeshFilter>();
			return g;
		}


		/// <summary>
		/// A delegate assigned through GenerateMtlFactoryCB takes precedence over OBJResources. The
		/// result may be null, which leaves the renderer slot empty.
		/// </summary>
		Material GenMaterial(IObjMtl fromInfo)
		{
			Material mat = null;

			/* based on the loaded object and mtl, create a material */
			if (fromInfo != null)
			{
				mat = (generateMtlFactoryCB != null) ? generateMtlFactoryCB(fromInfo) : OBJResources.GenerateMaterial(fromInfo);
			}

			/* if the material does not exist, and a default material has been provided, then use that */
			if ((mat == null) && (defaultMat != null))
				mat = new Material(defaultMat);
			
			/* name the new material appropriately */
			if (mat != null)
				mat.name = (fromInfo == null) ? "UnknownMaterial" : fromInfo.Name;
			
			return mat;
		}
		#endregion /* Assembly Helpers */


		#region Find Helpers
		/// <summary>
		/// Returns the first non-null texture whose name equals texName exactly. Returns null for a
		/// null array or an empty name.
		/// </summary>
		static Texture FindTexture(Texture[] textures, string texName)
		{
			if (textures == null)
				return null;
			if (String.IsNullOrEmpty(texName))
				return null;

			for (int texIter = 0; texIter < textures.Length; ++texIter)
			{
				if (textures[texIter] == null)
					continue;
				if (textures[texIter].name != texName)
					continue;
				return textures[texIter];
			}
			return null;
		}
		#endregion /* Find Helpers */


		#region Texture Finding
		/// <summary>
		/// The callback receives null, not an empty array, when no texture was found or filenames
		/// is null.
		/// </summary>
		IEnumerator LoadTexturesFromObjDirectory(IEnumerable<string> filenames, string objDirectory, ObjParserCB<Texture[]> texCB)
		{
			List<Texture> foundTextures = null;

			/* try to load textures for materials */
			if (filenames != null)
			{
				foreach (string texName in filenames)
				{
					if (String.IsNullOrEmpty(texName))
						continue;

					/* don't retrieve existing textures */
					if ((foundTextures != null) && foundTextures.Any(t => t.name == texName))
						continue;
					
					string texUrl = "file://";
					
					/* append obj path to url */
					if (!String.IsNullOrEmpty(objDirectory))
					{
						texUrl += objDirectory + '/';
					}
					
					/* append tex name */
					texUrl += texName;

					/* get that texture, yo */
					WWW texWWW = new WWW(texUrl);
					// The download is polled once per step until WWW reports done.
					while (!texWWW.isDone)
					{
						yield return false;
					}
					
					/* should the texture be usable? */
					Texture2D tex = texWWW.texture;
					
					/* yep, luckily we can use the blank textures to consider a texture to be invalid */
					if (IsValidTexture(tex))
					{
						// The texture is named after the filename as written in the mtl. The
						// duplicate check above compares against this name.
						tex.name = texName;
						
						if (foundTextures == null)
						{
							foundTextures = new List<Texture>();
						}

						foundTextures.Add(tex);
					}
				}
			}
			
			/* return the found textures */
			if (texCB != null)
				texCB(foundTextures == null ? null : foundTextures.ToArray());
		}
		#endregion /* Texture Finding */


		#region Asset Helpers
		static bool IsValidTexture(Texture2D inputTex)
		{
			bool valid = inputTex != null;
			
			/* check if the given texture is an 8x8 blank texture */
			if (valid && (inputTex.width == 8) && (inputTex.height == 8))
			{
				Color32[] pixels = inputTex.GetPixels32();
				// Only an 8x8 texture whose pixels all match this pattern is rejected. The listed
				// indices must be (255,0,0,255) and every other pixel (255,255,255,255). Any other
				// size, or a single differing pixel, counts as valid.
				int[] nonRedPixelIndex = new int[] { 3, 4, 11, 12, 27, 28, 36, 37, 41, 42, 45, 46, 49, 50, 53, 54, 58, 59, 60, 61 };
				
				bool invalid = true;
				for (int iter = 0; iter < pixels.Length; ++iter)
				{
					bool nonRedPixel = false;
					for (int nri = 0; nri < nonRedPixelIndex.Length; ++nri)
					{
						if (iter == nonRedPixelIndex[nri])
						{
							nonRedPixel = true;
							break;
						}
					}
					byte expectG = (byte)(nonRedPixel ? 0 : 255);
					byte expectB = (byte)(nonRedPixel ? 0 : 255);
					
					Color32 cur = pixels[iter];
					if ((cur.r != 255) || (cur.g != expectG) || (cur.b != expectB) || (cur.a != 255))
					{
						invalid = false;
						break;
					}
				}
				
				valid = !invalid;
			}
			
			return valid;
		}
		#endregion /* Asset Helpers */
	}
}
