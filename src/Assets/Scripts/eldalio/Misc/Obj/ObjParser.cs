using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace eldalio.Misc.Obj
{
    /// <summary>
    /// The actual Parser class/struct.
    /// </summary>
    public class ObjParser
    {
        public static readonly bool LHSIsDefault = true;


        /// <summary>
        /// This Method actually parses the Data from a Stream.
        /// </summary>
        private static IEnumerable<IObj> PerformParseObj( TextReader objText, bool lhs )
        {
            IEnumerable<IObj> ret = null;
            FinishEnumerator( ParseObjOperation( objText, ( IEnumerable<IObj> cb ) => { ret = cb; }, lhs, 0 ) );

            return ret;
        }

        /// <summary>
        /// This actually parses the mtlLib filepaths from a .obj file's text.
        /// </summary>
        private static IEnumerable<string> PerformParseObjForMtlFilenames( TextReader objText )
        {
            IEnumerable<string> ret = null;
            FinishEnumerator( ParseObjForMtlFilenamesOperation( objText, ( IEnumerable<string> cb ) => { ret = cb; }, 0 ) );

            return ret;
        }

        /// <summary>
        /// This actually parses the materials from a Stream.
        /// </summary>
        private static IEnumerable<IObjMtl> PerformParseMtl( TextReader mtlText )
        {
            IEnumerable<IObjMtl> ret = null;
            FinishEnumerator( ParseMtlOperation( mtlText, ( IEnumerable<IObjMtl> cb ) => { ret = cb; }, 0 ) );

            return ret;
        }

        /// <summary>
        /// This method actually parses a .mtl file's texture (map_Kd) filenames.
        /// </summary>
        private static IEnumerable<string> PerformParseMtlForTexFilenames( TextReader mtlText )
        {
            IEnumerable<string> ret = null;
            FinishEnumerator( ParseMtlForTexFilenamesOperation( mtlText, ( IEnumerable<string> cb ) => { ret = cb; }, 0 ) );

            return ret;
        }

        /// <summary>
        /// This does the actual parsing operation.
        /// </summary>
        private static IEnumerator ParseObjOperation( TextReader objText, ObjParserCB<IEnumerable<IObj>> cb, bool lhs, int linesPerStep )
        {
            if ( objText == null )
            {
                yield break;
            }

            if ( cb == null )
            {
                yield break;
            }


            List<IObj> container = new List<IObj>();
            TextReader sr = objText;
            yield return 0f;


            List<ObjConstructInfo> constructInfos = new List<ObjConstructInfo>();
            ObjConstructInfo tmpConstructor = new ObjConstructInfo();

            List<Vector3> allVertices = new List<Vector3>();
            List<Vector3> allNormals  = new List<Vector3>();
            List<Vector2> allUVs      = new List<Vector2>();

            List<string> currentGroups = new List<string>();
            string[]     whiteSpaceSplit = new string[] { " " };

            int  vertexCount       = 0;
            int  uvCount           = 0;
            int  nrmCount          = 0;
            bool hasParsedFace     = false;
            int  lineCounter       = 0;
            int  tmpTotalLineCount = 0;


            while ( sr.Peek() > 0 )
            {
                tmpTotalLineCount++;
                string line = sr.ReadLine();

                if ( line.Length < 2 )
                {
                    continue; //Skip this line...
                }
                if ( line[0] == '#' )
                {
                    continue; //It's a Comment...
                }

                //This function removes \t characters and double spaces from a string. 
                //It still may not take out ' ' characters at the end of a string! just.. be concious of this...
                line = RemoveExcessWhiteSpace( line );
                if ( line.Length < 2 )
                {
                    continue; //Nothing left after collapsing white space...
                }

                string tmpSubString = line.Substring( 0, 2 ); //We need the first two or so chars to determine what arguement we're parsing
                if ( tmpSubString == "g " || tmpSubString == "o " )
                {
                    bool shouldCreateNewObj = false;
                    if ( tmpSubString == "o " )
                    {
                        if ( hasParsedFace || !string.IsNullOrEmpty( tmpConstructor.ObjName ) )
                        {
                            shouldCreateNewObj = true;
                        }
                    }
                    else if ( tmpSubString == "g " )
                    {
                        if ( hasParsedFace )
                        {
                            shouldCreateNewObj = true;
                        }
                    }

                    //Check new obj!
                    if ( shouldCreateNewObj )
                    {
                        hasParsedFace = false;
                        tmpConstructor.GroupNames = new List<string>( currentGroups );
                        constructInfos.Add( tmpConstructor );

                        tmpConstructor = new ObjConstructInfo();
                    }
                }

                if ( tmpSubString == "g " )
                {
                    string[] names = line.Substring( 2 ).Split( whiteSpaceSplit, StringSplitOptions.RemoveEmptyEntries );
                    currentGroups = new List<string>( names );
                }
                else if ( tmpSubString == "o " ) //The Models actual Name! not sure if used
                {
                    tmpConstructor.ObjName = line.Substring( 2 );
                }
                else if ( tmpSubString == "v " ) //Position of Vertex
                {
                    float[] verts = StringArrayToFloatArray( line.Substring( 2 ).Split( whiteSpaceSplit, StringSplitOptions.RemoveEmptyEntries ) );
                    if ( verts.Length != 3 )
                    {
                        continue; //Invalid!? This line might be Corrupted or something! Obj files are pretty un-uniform in formating!
                    }

                    if ( lhs )
                    {
                        verts[0] = -verts[0]; //The X vert needs to be inverted for proper alignment!
                    }

                    allVertices.Add( new Vector3( verts[0], verts[1], verts[2] ) );
                    vertexCount++;
                }
                else if ( tmpSubString == "vt" ) //Texture Position
                {
                    float[] uvs = StringArrayToFloatArray( line.Substring( 2 ).Split( whiteSpaceSplit, StringSplitOptions.RemoveEmptyEntries ) );
                    if ( uvs.Length != 2 && uvs.Length != 3 ) //UVs can be just a 2d Vector, but sometimes a Third, apparently representing a third texture map? I've only ever seen "0."
                    {
                        continue;
                    }

                    allUVs.Add( new Vector2( uvs[0], uvs[1] ) );
                    uvCount++;
                }
                else if ( tmpSubString == "vn" ) //Vertex Normal aka Vertex Orientation!
                {
                    float[] normals = StringArrayToFloatArray( line.Substring( 2 ).Split( whiteSpaceSplit, StringSplitOptions.RemoveEmptyEntries ) );
                    if ( normals.Length != 3 )
                    {
                        continue;
                    }
                    Vector3 norm = new Vector3( normals[0], normals[1], normals[2] );
                    if ( lhs )
                    {
                        norm.x = -norm.x;
                    }

                    allNormals.Add( norm );
                    nrmCount++;
                }
                else if ( tmpSubString == "f " ) //We found a Face! It's guarenteed to have the 3 Vertex Position Indexes
                {
                    hasParsedFace = true;

                    string[] faces = line.Substring( 2 ).Split( whiteSpaceSplit, StringSplitOptions.RemoveEmptyEntries );
                    if ( faces.Length < 3 || faces.Length > 4 ) //Face can only be a Triangle or Quad!
                    {
                        continue;               //Invalid OBJ..
                    }

                    List<int> tmpFaceV = new List<int>();
                    List<int> tmpFaceVt = new List<int>();
                    List<int> tmpFaceVn = new List<int>();

                    for ( int i = 0; i < faces.Length; ++i )                                                            //Parse out each of the Face's Triangle Indices. Need to Subtract for int because .obj indices starts at 1, where as Unity's starts as 0!
                    {
                        string[] faceInfo = faces[i].Split( new string[] { "/" }, StringSplitOptions.None );            //We Split by / because each of the face's Triangle Indices is VertexPos/TexturePos (UVs)/Normal If there's no Tex Or normals, it might be VertexPos/Space/Space or VertexPos/Space/NormalPos/ 
                        int[]  faceVals = StringArrayToIntArray( faceInfo );                                            //We convert it to a Numerical Value for future Manipulation and get the 3 Values. They arent guarenteed to all be non-zero! The default in this case is 0
                        if ( faceInfo.Length > 0 )
                        {
                            //Negative Values Subtract from the latest count...
                            if ( faceVals[0] < 0 )
                            {
                                faceVals[0] = vertexCount + 1 + faceVals[0];
                            }

                            tmpFaceV.Add( faceVals[0] - 1 );

                            if ( faceInfo.Length > 1 && !string.IsNullOrEmpty( faceInfo[1] ) )                          //We have a Non-Empty UV Reference, and not all faces will encompass all references!
                            {
                                //Negative Values Subtract from the latest count...
                                if ( faceVals[1] < 0 )
                                {
                                    faceVals[1] = uvCount + 1 + faceVals[1];
                                }

                                tmpFaceVt.Add( faceVals[1] - 1 );
                            }

                            if ( faceInfo.Length > 2 && !string.IsNullOrEmpty( faceInfo[2] ) )
                            {
                                //Negative Values Subtract from the latest count...
                                if ( faceVals[2] < 0 )
                                {
                                    faceVals[2] = nrmCount + 1 + faceVals[2];
                                }

                                tmpFaceVn.Add( faceVals[2] - 1 );
                            }
                        }
                    }

                    if ( !lhs )
                    {
                        for ( int i = 0; i < Mathf.Min( tmpFaceV.Count, 3 ); i++ )                  //Add the first 3 indices to the Buffer
                        {
                            tmpConstructor.VIndices.Add( tmpFaceV[i] );
                        }
                        for ( int i = 0; i < Mathf.Min( tmpFaceVt.Count, 3 ); i++ )
                        {
                            tmpConstructor.UVIndices.Add( tmpFaceVt[i] );
                        }
                        for ( int i = 0; i < Mathf.Min( tmpFaceVn.Count, 3 ); i++ )
                        {
                            tmpConstructor.NrmIndices.Add( tmpFaceVn[i] );
                        }

                        if ( tmpFaceV.Count == 4 ) //Process Quads!
                        {
                            tmpConstructor.VIndices.Add( tmpFaceV[0] );
                            tmpConstructor.VIndices.Add( tmpFaceV[2] );
                            tmpConstructor.VIndices.Add( tmpFaceV[3] );
                        }
                        if ( tmpFaceVt.Count == 4 )
                        {
                            tmpConstructor.UVIndices.Add( tmpFaceVt[0] );
                            tmpConstructor.UVIndices.Add( tmpFaceVt[2] );
                            tmpConstructor.UVIndices.Add( tmpFaceVt[3] );
                        }
                        if ( tmpFaceVn.Count == 4 )
                        {
                            tmpConstructor.NrmIndices.Add( tmpFaceVn[0] );
                            tmpConstructor.NrmIndices.Add( tmpFaceVn[2] );
                            tmpConstructor.NrmIndices.Add( tmpFaceVn[3] );
                        }
                    }
                    else //Since the x dimension is inverted, we need to swap the order of the vertices to fix it!
                    {
                        for ( int i = Mathf.Min( tmpFaceV.Count, 3 ) - 1; i > -1; i-- ) //Add the first 3 indices to the Buffer
                        {
                            tmpConstructor.VIndices.Add( tmpFaceV[i] );
                        }
                        for ( int i = Mathf.Min( tmpFaceVt.Count, 3 ) - 1; i > -1; i-- )
                        {
                            tmpConstructor.UVIndices.Add( tmpFaceVt[i] );
                        }
                        for ( int i = Mathf.Min( tmpFaceVn.Count, 3 ) - 1; i > -1; i-- )
                        {
                            tmpConstructor.NrmIndices.Add( tmpFaceVn[i] );
                        }

                        if ( tmpFaceV.Count == 4 ) //Process Quads!
                        {
                            tmpConstructor.VIndices.Add( tmpFaceV[3] );
                            tmpConstructor.VIndices.Add( tmpFaceV[2] );
                            tmpConstructor.VIndices.Add( tmpFaceV[0] );
                        }
                        if ( tmpFaceVt.Count == 4 )
                        {
                            tmpConstructor.UVIndices.Add( tmpFaceVt[3] );
                            tmpConstructor.UVIndices.Add( tmpFaceVt[2] );
                            tmpConstructor.UVIndices.Add( tmpFaceVt[0] );
                        }
                        if ( tmpFaceVn.Count == 4 )
                        {
                            tmpConstructor.NrmIndices.Add( tmpFaceVn[3] );
                            tmpConstructor.NrmIndices.Add( tmpFaceVn[2] );
                            tmpConstructor.NrmIndices.Add( tmpFaceVn[0] );
                        }
                    }
                }
                else if ( tmpSubString == "us" ) //use mtl
                {
                    if ( line.Length > 5 && line.Substring( 0, 6 ) == "usemtl" ) //proper material arguement
                    {
                        tmpConstructor.MtlNames.Add( line.Substring( 7 ) );
                        tmpConstructor.SubMeshIndices.Add( tmpConstructor.VIndices.Count );
                    }
                }
                else if ( tmpSubString == "mt" )
                {
                    if ( line.StartsWith( "mtllib" ) && line.Length > 7 )
                    {
                        string[] fndPaths = line.Substring( 7 ).Split( whiteSpaceSplit, StringSplitOptions.RemoveEmptyEntries );
                        for ( int i = 0; i < fndPaths.Length; i++ )
                        {
                            if ( !tmpConstructor.MtlLibs.Contains( fndPaths[i] ) )
                            {
                                tmpConstructor.MtlLibs.Add( fndPaths[i] ); //We need this to load the material!
                            }
                        }
                    }
                }

                if ( linesPerStep > 0 )
                {
                    if ( ++lineCounter > linesPerStep - 1 )
                    {
                        lineCounter = 0;
                        yield return 0f;
                    }
                }
            }

            sr.Close();
            tmpConstructor.GroupNames = new List<string>( currentGroups );
            constructInfos.Add( tmpConstructor );

            //Now we need to Generate new Meshes!
            for ( int i = 0; i < constructInfos.Count; i++ )
            {
                ObjConstructInfo conInfo = constructInfos[i];

                IObj obj = new ObjInfo(); //We use this Wrapper Struct so that I can change things later and still maintain Backwards Compatibility

                obj.ObjName      = conInfo.GenerateObjName();
                obj.GroupNames   = conInfo.GroupNames.ToArray();
                obj.MtlNames     = conInfo.MtlNames.ToArray();
                obj.MtlLibFilenames = conInfo.MtlLibs.ToArray();

                Mesh mesh = new Mesh();
                List<Vector3> verts = new List<Vector3>();
                List<Vector2> uvs = new List<Vector2>();
                List<Vector3> normals = new List<Vector3>();
                List<int> tris = new List<int>();

                Dictionary<string, int> mappedTris = new Dictionary<string, int>(); //We need a cross reference array to find valid indices for the mesh due to a weird feature of Obj. Indexes for verts and UVs can be identical but share mismatched references to positions and textures!



                bool hasUvs = conInfo.UVIndices.Count == conInfo.VIndices.Count; //We dont necesarily need a 1-1 ratio of the V Indices and the UVs and Normal Indices, but we do for this weird ObjParsing Implementation.
                bool hasNormals = conInfo.NrmIndices.Count == conInfo.VIndices.Count;

                for ( int j = 0; j < conInfo.VIndices.Count; j++ )
                {
                    int tmpRawVIndex = conInfo.VIndices[j];
                    int tmpRawUVIndex = hasUvs ? conInfo.UVIndices[j] : -1;
                    int tmpRawNrmIndex = hasNormals ? conInfo.NrmIndices[j] : -1;

                    string triStr = string.Format( "{0}/{1}/{2}", tmpRawVIndex, tmpRawUVIndex, tmpRawNrmIndex );
                    int tmpTriI;
                    if ( mappedTris.ContainsKey( triStr ) )
                    {
                        tmpTriI = mappedTris[triStr];
                    }
                    else
                    {
                        tmpTriI = verts.Count;
                        mappedTris.Add( triStr, verts.Count );

                        verts.Add( allVertices[tmpRawVIndex] );
                        if ( hasUvs )
                        {
                            uvs.Add( allUVs[tmpRawUVIndex] );
                        }
                        if ( hasNormals )
                        {
                            normals.Add( allNormals[tmpRawNrmIndex] );
                        }
                    }


                    tris.Add( tmpTriI );
                }
                mesh.vertices = verts.ToArray();
                mesh.uv = uvs.ToArray();
                mesh.normals = normals.ToArray();

                if ( conInfo.SubMeshIndices.Count > 1 ) //We have submeshes
                {
                    mesh.subMeshCount = conInfo.SubMeshIndices.Count;
                    for ( int sMI = 0; sMI < conInfo.SubMeshIndices.Count; sMI++ )
                    {
                        int firstIndex = conInfo.SubMeshIndices[sMI];
                        int lastIndex = ( sMI + 1 ) >= conInfo.SubMeshIndices.Count ? conInfo.VIndices.Count : conInfo.SubMeshIndices[sMI + 1];

                        mesh.SetTriangles( tris.GetRange( firstIndex, lastIndex - firstIndex ).ToArray(), sMI );
                    }
                }
                else
                {
                    mesh.triangles = tris.ToArray();
                }

                if ( mesh.normals.Length == 0 )
                {
                    mesh.RecalculateNormals();
                }


                obj.Mesh = mesh;

                container.Add( obj );

                yield return 0.5f + ( ( (float)( i + 1 ) / (float)constructInfos.Count ) * 0.5f );
            }
            cb( container );
        }

        /// <summary>
        /// This operation parses through an .mtl file's text.
        /// </summary>
        private static IEnumerator ParseMtlOperation( TextReader mtlText, ObjParserCB<IEnumerable<IObjMtl>> cb, int linesPerStep )
        {
            if ( mtlText == null ) yield break;
            if ( cb == null ) yield break;

            List<IObjMtl> container = new List<IObjMtl>();
            TextReader sr = mtlText;
            bool foundMtl = false;
            ObjMtlContainer curData = ObjMtlContainer.Empty;
            int lineCounter = 0;

            while ( sr.Peek() > 0 )
            {
                string line = sr.ReadLine();

                if ( line.Length < 2 ) continue;
                line = RemoveExcessWhiteSpace( line ).TrimStart();
                if ( line.Length < 2 ) continue;


                string tmpSubString = line.Substring( 0, 2 ); //We need the first two or so chars to determine what arguement we're parsing

                if ( tmpSubString == "ne" ) //new mtl
                {
                    if ( line.Substring( 0, 6 ) == "newmtl" ) //proper material arguement
                    {
                        if ( foundMtl ) //Add Prev founded mtl
                        {
                            container.Add( new ObjMtlInfo( curData ) );
                        }
                        foundMtl = true;
                        curData = ObjMtlContainer.Empty;
                        curData.mtlName = line.Substring( 7 );
                    }
                }
                else if ( tmpSubString == "Ka" )
                {
                    float[] tmpVals = ParseStringForColorVals( line.Substring( 3 ), new char[] { ' ' } );
                    if ( tmpVals.Length > 2 )
                    {
                        curData.Ka = new ObjMtlColor( tmpVals[0], tmpVals[1], tmpVals[2] );
                    }
                }
                else if ( tmpSubString == "Kd" )
                {
                    float[] tmpVals = ParseStringForColorVals( line.Substring( 3 ), new char[] { ' ' } );
                    if ( tmpVals.Length > 2 )
                    {
                        curData.Kd = new ObjMtlColor( tmpVals[0], tmpVals[1], tmpVals[2] );
                    }
                }
                else if ( tmpSubString == "Ks" )
                {
                    float[] tmpVals = ParseStringForColorVals( line.Substring( 3 ), new char[] { ' ' } );
                    if ( tmpVals.Length > 2 )
                    {
                        curData.Ks = new ObjMtlColor( tmpVals[0], tmpVals[1], tmpVals[2] );
                    }
                }
                else if ( tmpSubString == "Tf" )
                {
                    float[] tmpVals = ParseStringForColorVals( line.Substring( 3 ), new char[] { ' ' } );
                    if ( tmpVals.Length > 2 )
                    {
                        curData.Tf = new ObjMtlColor( tmpVals[0], tmpVals[1], tmpVals[2] );
                    }
                }
                else if ( tmpSubString == "Ns" )
                {
                    float[] tmpVals = ParseStringForFloats( line.Substring( 3 ), new char[] { ' ' } );
                    if ( tmpVals.Length > 0 )
                    {
                        curData.Ns = tmpVals[0];
                    }
                }
                else if ( tmpSubString == "Ni" )
                {
                    float[] tmpVals = ParseStringForFloats( line.Substring( 3 ), new char[] { ' ' } );
                    if ( tmpVals.Length > 0 )
                    {
                        curData.Ni = tmpVals[0];
                    }
                }
                else if ( tmpSubString == "Tr" || tmpSubString == "d " )
                {
                    int tmpValIndex = ( tmpSubString[0] == 'T' ) ? 3 : 2;      //"d " has it's value closer to the beginning than "Tr", due to the 2 vs 3 char string headers.
                    float[] tmpVals = ParseStringForFloats( line.Substring( tmpValIndex ), new char[] { ' ' } );
                    if ( tmpVals.Length > 0 )
                    {
                        curData.d = ( tmpSubString[0] == 'T' ) ? 1f - tmpVals[0] : tmpVals[0];      //"Tr" is the transparency, one minus the dissolve.
                    }
                }
                else if ( tmpSubString == "il" ) //Should alwyas be "illum", but we Check just a tiny bit more to make sure, at least 7 chars
                {
                    if ( line.Substring( 0, 5 ) == "illum" )
                    {
                        float[] tmpVals = ParseStringForFloats( line.Substring( 6 ), new char[] { ' ' } );
                        if ( tmpVals.Length > 0 )
                        {
                            curData.illum = (int)tmpVals[0];
                        }
                    }
                }
                else if ( tmpSubString == "ma" ) //Material Maps for Textures
                {
                    //Nothing else with "ma" is acceptable.
                    if ( line.Length > 3 && line.Substring( 0, 4 ) == "map_" )
                    {
                        string tmpMapPropertyName = line.Substring( 4, 2 ).ToLower();
                        if ( tmpMapPropertyName == "ka" )
                        {
                            curData.map_Ka = line.Substring( 7 );
                        }
                        else if ( tmpMapPropertyName == "kd" )
                        {
                            curData.map_Kd = line.Substring( 7 );
                        }
                        else if ( tmpMapPropertyName == "ks" )
                        {
                            curData.map_Ks = line.Substring( 7 );
                        }
                        else if ( tmpMapPropertyName == "ns" )
                        {
                            curData.map_Ns = line.Substring( 7 );
                        }
                        else if ( tmpMapPropertyName == "d " )
                        {
                            curData.map_d = line.Substring( 6 );
                        }
                        else if ( tmpMapPropertyName == "bu" )
                        {
                            curData.bump = line.Substring( 9 );
                        }
                        else if ( tmpMapPropertyName == "di" )
                        {
                            curData.disp = line.Substring( 9 );
                        }
                        else if ( tmpMapPropertyName == "de" )
                        {
                            curData.decal = line.Substring( 10 );
                        }
                    }

                }
                else if ( tmpSubString == "di" )
                {
                    if ( line.Length > 3 && line.Substring( 0, 4 ) == "disp" )
                    {
                        curData.disp = line.Substring( 5 );
                    }
                }
                else if ( tmpSubString == "de" )
                {
                    if ( line.Length > 4 && line.Substring( 0, 5 ) == "decal" )
                    {
                        curData.decal = line.Substring( 6 );
                    }
                }
                else if ( tmpSubString == "bu" )
                {
                    if ( line.Length > 3 && line.Substring( 0, 4 ) == "bump" ) //Bump Map
                    {
                        curData.bump = line.Substring( 5 );
                    }
                }


                if ( linesPerStep > 0 )
                {
                    if ( ++lineCounter > linesPerStep - 1 )
                    {
                        lineCounter = 0;
                        yield return 0f;
                    }
                }

            }

            sr.Close();
            if ( foundMtl )
            {
                container.Add( new ObjMtlInfo( curData ) );
            }
            cb( container );
        }


        /// <summary>
        /// This operation scans the text for all of the found mtlFilenames.
        /// </summary>
        private static IEnumerator ParseObjForMtlFilenamesOperation( TextReader objText, ObjParserCB<IEnumerable<string>> cb, int linesPerStep )
        {
            if ( objText == null ) yield break;
            if ( cb == null ) yield break;

            List<string> container = new List<string>();
            string[] whiteSpaceSplit = new string[] { " " };
            TextReader sr = objText;
            yield return 0f;
            int lineCounter = 0;

            while ( sr.Peek() > 0 )
            {
                string line = sr.ReadLine();
                if ( line.Length < 7 ) continue;

                string tmpSubString = line.Substring( 0, 6 );
                if ( tmpSubString == "mtllib" )
                {
                    line = RemoveExcessWhiteSpace( line );
                    string[] tmpPaths = line.Substring( 7 ).Split( whiteSpaceSplit, StringSplitOptions.RemoveEmptyEntries );
                    foreach ( string mtlFilePath in tmpPaths )
                    {
                        if ( !string.IsNullOrEmpty( mtlFilePath ) )
                        {
                            if ( !container.Contains( mtlFilePath ) )
                                container.Add( mtlFilePath );
                        }
                    }
                }
                if ( linesPerStep > 0 )
                {
                    if ( ++lineCounter > linesPerStep - 1 )
                    {
                        lineCounter = 0;
                        yield return 0f;
                    }
                }
            }

            sr.Close();
            cb( container );
        }

        /// <summary>
        /// This method actually parses a .mtl file's texture (map_Kd) filenames.
        /// </summary>
        private static IEnumerator ParseMtlForTexFilenamesOperation( TextReader mtlText, ObjParserCB<IEnumerable<string>> cb, int linesPerStep )
        {
            if ( mtlText == null ) yield break;
            if ( cb == null ) yield break;

            List<string> container = new List<string>();
            IEnumerable<IObjMtl> mtlInfos = null;

            IEnumerator mtlOp = ParseMtlOperation( mtlText, ( IEnumerable<IObjMtl> cb_mtl ) => { mtlInfos = cb_mtl; }, linesPerStep );
            while ( mtlOp.MoveNext() )
            {
                yield return false;
            }

            string[] texNames = mtlInfos.FindAllUsedTextureNames();
            if ( texNames.Length > 0 )
            {
                container.AddRange( texNames );
            }
            cb( container );
        }


        /// <summary>
        /// Removes excess white space on a given string. Doesn't handle 
        /// characters that the regex (in c#) classifies as whitespace, which includes
        /// a lot more than just ' ' and '	'.
        /// </summary>
        private static string RemoveExcessWhiteSpace( string fromString )
        {
            if ( fromString == null )
            {
                return string.Empty;
            }
            if ( fromString.LastIndexOf( "\t" ) != -1 ) //Remove Tabs
            {
                fromString = fromString.Replace( "\t", " " );
            }
            while ( fromString.LastIndexOf( "  " ) != -1 ) //Remove double spaces
            {
                fromString = fromString.Replace( "  ", " " );
            }
            return fromString;
        }

        private static float[] ParseStringForFloats( string toParse, char[] seperators )
        {
            if ( toParse == null )
            {
                toParse = string.Empty;
            }
            string[] tmpStrFloats = toParse.Split( seperators );
            return StringArrayToFloatArray( tmpStrFloats );
        }

        private static float[] ParseStringForColorVals( string toParse, char[] seperators )
        {
            if ( toParse == null )
            {
                toParse = string.Empty;
            }
            if ( toParse.Length > 5 && toParse.Substring( 3, 3 ) == "spe" ) //It's a texture, not a value!
            {
                return new float[0];
            }
            if ( toParse.Length > 5 && toParse.Substring( 3, 3 ) == "xyz" ) //CIE Vals are currently not supported by Unity...
            {
                return new float[0];
            }
            float[] tmpVals = ParseStringForFloats( toParse, seperators );
            if ( tmpVals.Length == 1 )
            {
                float f = tmpVals[0];
                tmpVals = new float[]
                    {
                        f,
                        f,
                        f
                    };
            }
            return tmpVals;
        }

        /// <summary>
        /// Unity's IEnumerators don't automatically finish themselves when performing lazy operations. This is why they exist, 
        /// but it's a pain to remember, especially if you lose code-sight of the yield return statement logic. I use a bit of polymorphism
        /// to force enumerator operations to be completed by force, if I need immediate results from an operation! 
        /// 
        /// Use this for befuddlement, but don't do it, unless you absolutely must!
        /// </summary>
        private static void FinishEnumerator( IEnumerator toFinish )
        {
            if ( toFinish == null )
            {
                return;
            }
            while ( toFinish.MoveNext() )
            {
            }
        }
        private static float[] StringArrayToFloatArray( string[] toParse )
        {
            return StringArrayToFloatArray( toParse, 0f );
        }
        private static float[] StringArrayToFloatArray( string[] toParse, float defaultVal )
        {
            if ( toParse == null )
            {
                return null;
            }
            float[] nums = new float[toParse.Length];
            for ( int i = 0; i < nums.Length; i++ )
            {
                float tmpVal;
                if ( float.TryParse( toParse[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out tmpVal ) )
                {
                    nums[i] = tmpVal;
                }
                else
                {
                    nums[i] = defaultVal;
                }
            }
            return nums;
        }
        private static int[] StringArrayToIntArray( string[] toParse )
        {
            return StringArrayToIntArray( toParse, 0 );
        }

        private static int[] StringArrayToIntArray( string[] toParse, int defaultVal )
        {
            if ( toParse == null )
            {
                return null;
            }
            int[] nums = new int[toParse.Length];
            for ( int i = 0; i < nums.Length; i++ )
            {
                int tmpVal;
                if ( int.TryParse( toParse[i], out tmpVal ) )
                {
                    nums[i] = tmpVal;
                }
                else
                {
                    nums[i] = defaultVal;
                }
            }
            return nums;
        }


        /// <summary>
        /// The objText should contain the entire .obj file's content.
        /// </summary>
        public static IEnumerable<IObj> ParseObj( string objText )
        {
            return ParseObj( objText, LHSIsDefault );
        }
        /// <summary>
        /// The objText should contain the entire .obj file's content.
        /// The bool lhs should be true, for Unity applications.
        /// </summary>
        public static IEnumerable<IObj> ParseObj( string objText, bool lhs )
        {
            return ParseObj( new StringReader( objText ), lhs );
        }

        /// <summary>
        /// The objText should contain the entire .obj file's content.
        /// </summary>
        public static IEnumerable<IObj> ParseObj( TextReader objStream )
        {
            return ParseObj( objStream, LHSIsDefault );
        }

        /// <summary>
        /// The .obj Stream's Data.
        /// The bool lhs should be true, for Unity applications.
        /// </summary>
        public static IEnumerable<IObj> ParseObj( TextReader objStream, bool lhs )
        {
            return PerformParseObj( objStream, lhs );
        }

        //Enumerator that allows for separable parsing, like for DisplayProgress!

        /// <summary>
        /// The objText should contain the entire .obj file's content. Use this to display progress between the parser's operations!
        /// </summary>
        public static IEnumerator ParseObjEnumerator( string objText, ObjParserCB<IEnumerable<IObj>> cb )
        {
            return ParseObjEnumerator( objText, cb, LHSIsDefault );
        }
        /// <summary>
        /// The objText should contain the entire .obj file's content. Use this to display progress between the parser's operations!
        /// The bool lhs should be true, for Unity applications.
        /// </summary>
        public static IEnumerator ParseObjEnumerator( string objText, ObjParserCB<IEnumerable<IObj>> cb, bool lhs )
        {
            return ParseObjEnumerator( objText, cb, lhs, 1 );
        }
        /// <summary>
        /// The objText should contain the entire .obj file's content. Use this to display progress between the parser's operations!
        /// The bool lhs should be true, for Unity applications.
        /// The int linesPerStep should dictate how many lines are parsed per operation.
        /// </summary>
        public static IEnumerator ParseObjEnumerator( string objText, ObjParserCB<IEnumerable<IObj>> cb, bool lhs, int linesPerStep )
        {
            return ParseObjEnumerator( new StringReader( objText ), cb, lhs, linesPerStep );
        }

        /// <summary>
        /// The .obj Stream's Data. Use this to display progress between the parser's operations!
        /// </summary>
        public static IEnumerator ParseObjEnumerator( TextReader objStream, ObjParserCB<IEnumerable<IObj>> cb )
        {
            return ParseObjEnumerator( objStream, cb, LHSIsDefault );
        }
        /// <summary>
        /// The .obj Stream's Data. Use this to display progress between the parser's operations!
        /// The bool lhs should be true, for Unity applications.
        /// </summary>
        public static IEnumerator ParseObjEnumerator( TextReader objStream, ObjParserCB<IEnumerable<IObj>> cb, bool lhs )
        {
            return ParseObjEnumerator( objStream, cb, lhs, 1 );
        }
        /// <summary>
        /// The .obj Stream's Data. Use this to display progress between the parser's operations!
        /// The bool lhs should be true, for Unity applications.
        /// The int linesPerStep should dictate how many lines are parsed per operation.
        /// </summary>
        public static IEnumerator ParseObjEnumerator( TextReader objStream, ObjParserCB<IEnumerable<IObj>> cb, bool lhs, int linesPerStep )
        {
            return ParseObjOperation( objStream, cb, lhs, linesPerStep );
        }


        /// <summary>
        /// This function returns the filenames the .obj file refers to for Materials (.mtl files).
        /// </summary>
        public static IEnumerable<string> ParseObjForMtlFilenames( string objText )
        {
            return ParseObjForMtlFilenames( new StringReader( objText ) );
        }

        /// <summary>
        /// This function returns the filenames the .obj file refers to for Materials (.mtl files).
        /// </summary>
        public static IEnumerable<string> ParseObjForMtlFilenames( TextReader objStream )
        {
            return PerformParseObjForMtlFilenames( objStream );
        }

        /// <summary>
        /// This enumerator allows for progress reporting...
        /// </summary>
        public static IEnumerator ParseObjForMtlFilenamesEnumerator( string objText, ObjParserCB<IEnumerable<string>> cb )
        {
            return ParseObjForMtlFilenamesEnumerator( objText, cb, 1 );
        }
        /// <summary>
        /// This enumerator allows for progress reporting...
        /// The int linesPerStep should dictate how many lines are parsed per operation.
        /// </summary>
        public static IEnumerator ParseObjForMtlFilenamesEnumerator( string objText, ObjParserCB<IEnumerable<string>> cb, int linesPerStep )
        {
            return ParseObjForMtlFilenamesEnumerator( new StringReader( objText ), cb, linesPerStep );
        }
        /// <summary>
        /// This enumerator allows for progress reporting...
        /// </summary>
        public static IEnumerator ParseObjForMtlFilenamesEnumerator( TextReader objStream, ObjParserCB<IEnumerable<string>> cb )
        {
            return ParseObjForMtlFilenamesEnumerator( objStream, cb, 1 );
        }
        /// <summary>
        /// This enumerator allows for progress reporting...
        /// The int linesPerStep should dictate how many lines are parsed per operation.
        /// </summary>
        public static IEnumerator ParseObjForMtlFilenamesEnumerator( TextReader objStream, ObjParserCB<IEnumerable<string>> cb, int linesPerStep )
        {
            return ParseObjForMtlFilenamesOperation( objStream, cb, linesPerStep );
        }


        /// <summary>
        /// The .mtl Data.
        /// </summary>
        public static IEnumerable<IObjMtl> ParseMtl( string mtlText )
        {
            return ParseMtl( new StringReader( mtlText ) );
        }

        /// <summary>
        /// The .mtl Stream.
        /// </summary>
        public static IEnumerable<IObjMtl> ParseMtl( TextReader mtlStream )
        {
            return PerformParseMtl( mtlStream );
        }


        /// <summary>
        /// This enumerator allows for progress reporting...
        /// </summary>
        public static IEnumerator ParseMtlEnumerator( string mtlText, ObjParserCB<IEnumerable<IObjMtl>> cb )
        {
            return ParseMtlEnumerator( mtlText, cb, 1 );
        }
        /// <summary>
        /// This enumerator allows for progress reporting...
        /// The int linesPerStep should dictate how many lines are parsed per operation.
        /// </summary>
        public static IEnumerator ParseMtlEnumerator( string mtlText, ObjParserCB<IEnumerable<IObjMtl>> cb, int linesPerStep )
        {
            return ParseMtlEnumerator( new StringReader( mtlText ), cb, linesPerStep );
        }
        /// <summary>
        /// This enumerator allows for progress reporting...
        /// </summary>
        public static IEnumerator ParseMtlEnumerator( TextReader mtlStream, ObjParserCB<IEnumerable<IObjMtl>> cb )
        {
            return ParseMtlEnumerator( mtlStream, cb, 1 );
        }
        /// <summary>
        /// This enumerator allows for progress reporting...
        /// The int linesPerStep should dictate how many lines are parsed per operation.
        /// </summary>
        public static IEnumerator ParseMtlEnumerator( TextReader mtlStream, ObjParserCB<IEnumerable<IObjMtl>> cb, int linesPerStep )
        {
            return ParseMtlOperation( mtlStream, cb, linesPerStep );
        }


        /// <summary>
        /// This function returns a .mtl textfile's texture filenames! (map_Kd)
        /// </summary>
        public static IEnumerable<string> ParseMtlForTexFilenames( string mtlText )
        {
            return ParseMtlForTexFilenames( new StringReader( mtlText ) );
        }

        /// <summary>
        /// This function returns a .mtl textfile's texture filenames! (map_Kd)
        /// </summary>
        public static IEnumerable<string> ParseMtlForTexFilenames( TextReader mtlStream )
        {
            return PerformParseMtlForTexFilenames( mtlStream );
        }

        /// <summary>
        /// This enumerator allows for progress reporting...
        /// </summary>
        public static IEnumerator ParseMtlForTexFilenamesEnumerator( string mtlText, ObjParserCB<IEnumerable<string>> cb )
        {
            return ParseMtlForTexFilenamesEnumerator( mtlText, cb, 1 );
        }
        /// <summary>
        /// This enumerator allows for progress reporting...
        /// The int linesPerStep should dictate how many lines are parsed per operation.
        /// </summary>
        public static IEnumerator ParseMtlForTexFilenamesEnumerator( string mtlText, ObjParserCB<IEnumerable<string>> cb, int linesPerStep )
        {
            return ParseMtlForTexFilenamesEnumerator( new StringReader( mtlText ), cb, linesPerStep );
        }
        /// <summary>
        /// This enumerator allows for progress reporting...
        /// </summary>
        public static IEnumerator ParseMtlForTexFilenamesEnumerator( TextReader mtlStream, ObjParserCB<IEnumerable<string>> cb )
        {
            return ParseMtlForTexFilenamesEnumerator( mtlStream, cb, 1 );
        }
        /// <summary>
        /// This enumerator allows for progress reporting...
        /// The int linesPerStep should dictate how many lines are parsed per operation.
        /// </summary>
        public static IEnumerator ParseMtlForTexFilenamesEnumerator( TextReader mtlStream, ObjParserCB<IEnumerable<string>> cb, int linesPerStep )
        {
            return ParseMtlForTexFilenamesOperation( mtlStream, cb, linesPerStep );
        }

        #region Private Classes

        /// <summary>
        /// This internal class is used for building new meshes and submesh configurations, because Unity's Mesh object
        /// doesn't have a convenient (or at the very most) Add(vertex), Add(vertex), Add(tri) type method, which is how the .obj file is 
        /// essentially structured.
        /// 
        /// It acts as a mini-Mesh builder, allows one to build a temporary Mesh.
        /// </summary>
        private class ObjConstructInfo
        {
            public List<string> GroupNames = new List<string>();
            public string       ObjName    = string.Empty;
            public List<string> MtlNames   = new List<string>(); //More than one has been seen in a submesh context with the "usemtl" parsing. Use submesh structure to isolate materials.
            public List<string> MtlLibs    = new List<string>();
            public List<int>    VIndices   = new List<int>();
            public List<int>    UVIndices  = new List<int>();
            public List<int>    NrmIndices = new List<int>();

            //Offsets for Submesh construction.
            public List<int> SubMeshIndices = new List<int>();

            public string GenerateObjName()
            {
                if ( !string.IsNullOrEmpty( ObjName ) )
                {
                    return ObjName;
                }
                else if ( GroupNames.Count > 0 )
                {
                    return GroupNames[0];
                }
                else if ( MtlNames.Count > 0 )
                {
                    return MtlNames[0];
                }
                else
                {
                    return string.Empty;
                }
            }
        }


        #endregion
    }
}
