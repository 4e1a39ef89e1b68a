/*
 * Writes and removes the HKEY_CLASSES_ROOT entries that let COM clients create the public types of
 * a .NET assembly, and checks whether a ProgID's class points at a server file that exists.
 * RegisterAssembly and UnregisterAssembly filter the exported types and sort each into a value
 * type, a COM-imported type or a managed class, then pass it to the matching writer or remover.
 * Each of these writes and deletes runs in the 32-bit registry view, and again in the 64-bit view
 * on a 64-bit OS. Removal deletes named values, then prunes each key from the deepest up once it
 * is empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using PrintEngine.Common;

namespace TORVOVO.Core {
	/// <summary>
	/// Used for registering and unregistering classes with COM, so that non-.Net applications (e.g. VBA) can access them.
	/// <para>
	/// Used to register/unregister assembly exposed to COM.
	/// </para>
	/// </summary>
	public static class ComRegistrationServices {
		/// <summary>
		/// Component category GUID. It is written as an empty subkey under each managed class's
		/// Implemented Categories key, and with its description under Component Categories.
		/// </summary>
		private const string ManagedCategoryGuidStr = "{62C8FE65-4EBB-45e7-B440-6E39B2CDBF29}";
		/// <summary>
		/// ThreadingModel value written for managed classes, so COM clients in either apartment
		/// kind can load them.
		/// </summary>
		private const string ManagedTypeThreadingModel = "Both";
		private const string ComponentCategorySubKey = "Component Categories";
		private const string ManagedCategoryDescription = ".NET Category";
		private const string ImplementedCategoriesSubKey = "Implemented Categories";
		private const string MsCorEEFileName = "mscoree.dll";
		/// <summary>
		/// Top-level key names under HKEY_CLASSES_ROOT: Record holds value types, CLSID holds
		/// classes and TypeLib holds primary interop assembly entries.
		/// </summary>
		private const string RecordRootName = "Record";
		private const string ClsIdRootName = "CLSID";
		private const string strTlbRootName = "TypeLib";

		/// <summary>
		/// Server subkeys of a CLSID; IsValidComObjectRegistryValues checks LocalServer32 before
		/// InprocServer32.
		/// </summary>
		private const string InprocServer32 = "InprocServer32";
		private const string LocalServer32 = "LocalServer32";
		/// <summary>
		/// Used to cut a server command line right after the file name, so arguments that follow it
		/// don't spoil the File.Exists check.
		/// </summary>
		private static readonly string[] ServerFileExtensions = { ".exe", ".dll", ".ocx" };

		/// <summary>
		/// Checks if progId has been already registered.
		/// </summary>
		/// <param name="progId">The program id.</param>
		/// <returns></returns>
		public static bool IsComClassRegistered(string progId) {
			bool isRegistered = false;
			// The ProgID is resolved to its type and CLSID; an unknown ProgID yields null, and the
			// method returns false without opening any view.
			var type = Type.GetTypeFromProgID(progId);
			if (type != null) {
				var typeGuid = type.GUID;
				// Both views are tried. Once the 32-bit view finds a valid server, the guard skips
				// the 64-bit check, so a true result is kept.
				RegistryView.ExecuteWithAllViews(RegistryHive.ClassesRoot, x => {
					if(!isRegistered)
						isRegistered = IsValidComObjectRegistryValues(x, typeGuid);
				});
			}
			return isRegistered;
		}
		/// <summary>
		/// Same check, with the CLSID lookup limited to the 32-bit registry view.
		/// </summary>
		public static bool IsComClassRegisteredX86(string progId) {
			bool isRegistered = false;
			var type = Type.GetTypeFromProgID(progId);
			if (type != null) {
				var typeGuid = type.GUID;
				RegistryView.ExecuteWithX86(RegistryHive.ClassesRoot, x => {
					isRegistered = IsValidComObjectRegistryValues(x, typeGuid);
				});
			}
			return isRegistered;
		}

		/// <summary>
		/// Same check, with the CLSID lookup limited to the 64-bit registry view.
		/// </summary>
		public static bool IsComClassRegisteredX64(string progId) {
			bool isRegistered = false;
			var type = Type.GetTypeFromProgID(progId);
			if (type != null) {
				var typeGuid = type.GUID;
				RegistryView.ExecuteWithX64(RegistryHive.ClassesRoot, x => {
					isRegistered = IsValidComObjectRegistryValues(x, typeGuid);
				});
			}
			return isRegistered;
		}

		/// <summary>
		/// Returns true when CLSID\{guid} has a LocalServer32 or InprocServer32 default value
		/// naming an existing file. The value is cut after the first known extension:
		/// "C:\Apps\srv.exe /automation" becomes "C:\Apps\srv.exe" before File.Exists. A value
		/// containing none of .exe, .dll or .ocx never counts.
		/// </summary>
		private static bool IsValidComObjectRegistryValues(RegistryKey rootKey, Guid typeGuid) {
			using (var clsid = rootKey.OpenSubKey(ClsIdRootName)) {
				using (var typeKey = clsid.OpenSubKey(typeGuid.ToString("B"))) {
					if (typeKey != null) {
						string[] serverTypes = { LocalServer32, InprocServer32 };
						foreach (var serverType in serverTypes) {
							using (var serverKey = typeKey.OpenSubKey(serverType)) {
								if (serverKey != null) {
									var serverFile = serverKey.GetValue(string.Empty) as string;
									if (!string.IsNullOrEmpty(serverFile)) {
										foreach (var extenstion in ServerFileExtensions) {
											// Case-insensitive search, so ".DLL" matches as well;
											// the first truncated path that exists ends the search
											// with true.
											var index = serverFile.IndexOf(extenstion, StringComparison.OrdinalIgnoreCase);
											if (index != -1) {
												serverFile = serverFile.Substring(0, index + extenstion.Length);
												if (!string.IsNullOrEmpty(serverFile) && File.Exists(serverFile)) {
													return true;
												}
											}
										}

									}
								}
							}
						}
					}
				}
			}

			return false;
		}

		#region Assembly registration

		/// <summary>
		/// Registers the managed assembly to be accessible to COM clients.
		/// </summary>
		/// <param name="assembly">The assembly to register.</param>
		/// <param name="registrationOptions">Registration options.</param>
		/// <returns></returns>
		public static bool RegisterAssembly(Assembly assembly,
			AssemblyRegistrationFlags registrationOptions) {
			// A reflection-only assembly is refused, because CallUserDefinedRegistrationMethod
			// later invokes methods, which such an assembly can't execute.
			ExceptionHelper.EnsureArgumentNotNull(assembly, "assembly");
			if (assembly.ReflectionOnly)
				throw new InvalidOperationException("Invalid COM registration method signature");

			var asmName = assembly.FullName;
			if (asmName == null)
				throw new InvalidOperationException("Assembly name can't be empty");

			string asmCodeBase = null;
			// CodeBase is recorded only when SetCodeBase is requested. Otherwise asmCodeBase stays
			// null and every writer skips that value.
			if ((registrationOptions & AssemblyRegistrationFlags.SetCodeBase) != 0) {
				asmCodeBase = assembly.Location;

				if (asmCodeBase == null)
					throw new InvalidOperationException("No assembly code base");
			}
			var asmNameObj = new AssemblyName(assembly.FullName);
			var asmVersion = asmNameObj.Version.ToString();
			// Deferred query: the loop enumerates it once, and the Any call at the end enumerates
			// it again.
			var typeList = GetRegistrableTypesInAssembly(assembly);
			var asmRuntimeVersion = assembly.ImageRuntimeVersion;

			// Register each type that requires registration
			foreach (var type in typeList) {
				// The order of the tests matters. Structs go to Record and COM-imported classes
				// come next. Everything else is registered as a managed class with a ProgID.
				if (IsRegisteredAsValueType(type))
					RegisterValueType(type, asmName, asmVersion, asmCodeBase, asmRuntimeVersion);
				else if (TypeRepresentsComType(type))
					RegisterComImportedType(type, asmName, asmVersion, asmCodeBase, asmRuntimeVersion);
				else
					RegisterManagedType(type, asmName, asmVersion, asmCodeBase, asmRuntimeVersion);

				// The type's own registration method runs only after its keys have been written in
				// every view.
				CallUserDefinedRegistrationMethod(type, true);
			}

			// Each PrimaryInteropAssembly attribute adds one TypeLib version entry.
			var piaList = assembly.GetCustomAttributes(typeof(PrimaryInteropAssemblyAttribute), false)
				.Cast<PrimaryInteropAssemblyAttribute>();

			foreach (var pia in piaList) RegisterPrimaryInteropAssembly(assembly, asmCodeBase, pia);

			// True when anything was registered. An assembly with no qualifying types and no PIA
			// attributes returns false and writes nothing.
			return typeList.Any() || piaList.Any();
		}

		/// <summary>
		/// Unregisters the managed assembly from COM clients.
		/// </summary>
		/// <param name="assembly">The assembly.</param>
		/// <returns></returns>
		public static bool UnregisterAssembly(Assembly assembly) {
			ExceptionHelper.EnsureArgumentNotNull(assembly, "assembly");
			if (assembly.ReflectionOnly)
				throw new InvalidOperationException("Assembly must not be loaded in ReflectionOnly mode");

			// The version must match the one used at registration, because only that version's
			// subkey is removed; keys written for other versions stay.
			var assemblyNameObj = new AssemblyName(assembly.FullName);
			var assemblyVersion = assemblyNameObj.Version.ToString();
			// Get the list of registerable type

			var typeList = GetRegistrableTypesInAssembly(assembly);

			// Unregister each type that requires registration
			foreach (var type in typeList) {
				// Custom unregistration runs before the keys are removed, the reverse of the order
				// in RegisterAssembly.
				CallUserDefinedRegistrationMethod(type, false);

				if (IsRegisteredAsValueType(type))
					UnregisterValueType(type, assemblyVersion);
				else if (TypeRepresentsComType(type))
					UnregisterComImportedType(type, assemblyVersion);
				else
					UnregisterManagedType(type, assemblyVersion);
			}

			var piaList = assembly.GetCustomAttributes(typeof(PrimaryInteropAssemblyAttribute), false)
				.Cast<PrimaryInteropAssemblyAttribute>();

			foreach (var pia in piaList)
				UnregisterPrimaryInteropAssembly(assembly, pia);

			return typeList.Any() || piaList.Any();
		}

		/// <summary>
		/// Writes Record\{guid}\{version} with Class, Assembly and RuntimeVersion, plus CodeBase
		/// when one was given. The GUID comes from Marshal.GenerateGuidForType, as in
		/// UnregisterValueType, so both address the same key.
		/// </summary>
		private static void RegisterValueType(Type type, string asmName, string asmVersion, string codeBase,
			string runtimeVersion) {
			var guidStr = Marshal.GenerateGuidForType(type).ToString("B");


			RegistryView.ExecuteWithAllViews(RegistryHive.ClassesRoot, root => {
				using (var recordKey = root.CreateSubKey(RecordRootName))
				using (var classKey = recordKey.CreateSubKey(guidStr))
				using (var versionKey = classKey.CreateSubKey(asmVersion)) {
					versionKey.SetValue("Class", type.FullName);
					versionKey.SetValue("Assembly", asmName);
					versionKey.SetValue("RuntimeVersion", runtimeVersion);
					if (!string.IsNullOrEmpty(codeBase))
						versionKey.SetValue("CodeBase", codeBase);
				}
			});
		}

		/// <summary>
		/// Writes the class values under CLSID\{guid}\InprocServer32 and again under its version
		/// subkey. Unlike RegisterManagedType, it writes no default server value, no ProgID and no
		/// category.
		/// </summary>
		private static void RegisterComImportedType(Type type, string asmName, string asmVersion, string asmCodeBase,
			string runtimeVersion) {
			var guidStr = Marshal.GenerateGuidForType(type).ToString("B");


			RegistryView.ExecuteWithAllViews(RegistryHive.ClassesRoot, root => {
				using (var clsidKey = root.CreateSubKey(ClsIdRootName))
				using (var classKey = clsidKey.CreateSubKey(guidStr))
				using (var serverKey = classKey.CreateSubKey(InprocServer32)) {
					serverKey.SetValue("Class", type.FullName);
					serverKey.SetValue("Assembly", asmName);
					serverKey.SetValue("RuntimeVersion", runtimeVersion);
					if (asmCodeBase != null) serverKey.SetValue("CodeBase", asmCodeBase);

					using (var versionKey = serverKey.CreateSubKey(asmVersion)) {
						versionKey.SetValue("Class", type.FullName);
						versionKey.SetValue("Assembly", asmName);
						versionKey.SetValue("RuntimeVersion", runtimeVersion);
						if (asmCodeBase != null) versionKey.SetValue("CodeBase", asmCodeBase);
					}
				}
			});
		}

		private static void RegisterManagedType(Type type, string asmName, string asmVersion, string asmCodeBase,
			string runtimeVersion) {
			var typeGuidStr = Marshal.GenerateGuidForType(type).ToString("B");
			// An empty ProgID skips both the ProgID root key and the ProgId subkey of the CLSID.
			var progId = Marshal.GenerateProgIdForType(type);

			// In each view this writes ProgID (default = type name) and ProgID\CLSID (default =
			// guid). It then writes CLSID\{guid} with InprocServer32, a version subkey, a ProgId
			// subkey and the implemented category.
			RegistryView.ExecuteWithAllViews(RegistryHive.ClassesRoot, root => {
				if (!string.IsNullOrEmpty(progId)) {
					using (var progIdKey = root.CreateSubKey(progId)) {
						progIdKey.SetValue(string.Empty, type.FullName);
						using (var clsIdKey = progIdKey.CreateSubKey(ClsIdRootName)) {
							clsIdKey.SetValue(string.Empty, typeGuidStr);
						}
					}
				}

				// Register file infos under the CLSID key.
				using (var clsIdKey = root.CreateSubKey(ClsIdRootName))
				using (var typeKey = clsIdKey.CreateSubKey(typeGuidStr)) {
					typeKey.SetValue(string.Empty, type.FullName);
					using (var serverKey = typeKey.CreateSubKey(InprocServer32)) {
						// The in-process server is the runtime shim mscoree.dll, not the assembly;
						// the Class, Assembly, RuntimeVersion and CodeBase values tell it which
						// type to load.
						serverKey.SetValue(string.Empty, MsCorEEFileName);
						serverKey.SetValue("ThreadingModel", ManagedTypeThreadingModel);
						serverKey.SetValue("Class", type.FullName);
						serverKey.SetValue("Assembly", asmName);
						serverKey.SetValue("RuntimeVersion", runtimeVersion);
						if (asmCodeBase != null) serverKey.SetValue("CodeBase", asmCodeBase);

						// The version subkey repeats the values, so several assembly versions can
						// sit side by side. UnregisterManagedType counts these subkeys to decide
						// what to keep.
						using (var versionKey = serverKey.CreateSubKey(asmVersion)) {
							versionKey.SetValue("Class", type.FullName);
							versionKey.SetValue("Assembly", asmName);
							versionKey.SetValue("RuntimeVersion", runtimeVersion);
							if (asmCodeBase != null) versionKey.SetValue("CodeBase", asmCodeBase);
						}

						if (!string.IsNullOrEmpty(progId)) {
							// The ProgId subkey goes on the CLSID key, not under InprocServer32,
							// even though it is created inside that block.
							using (var progIdKey = typeKey.CreateSubKey("ProgId")) {
								progIdKey.SetValue(string.Empty, progId);
							}
						}
					}

					// Only the presence of the category key matters; the empty using block creates
					// the key and closes it.
					using (var implementedCategoriesKey = typeKey.CreateSubKey(ImplementedCategoriesSubKey)) {
						using (var catId = implementedCategoriesKey.CreateSubKey(ManagedCategoryGuidStr)) {
						}
					}
				}

				// Runs once per managed type, so the shared category key is rewritten with the
				// same value each time.
				EnsureManagedCategoryExists(root);
			});
		}

		private static void EnsureManagedCategoryExists(RegistryKey root) {
			using (var categoryRootKey = root.CreateSubKey(ComponentCategorySubKey))
			using (var catIdKey = categoryRootKey.CreateSubKey(ManagedCategoryGuidStr)) {
				catIdKey.SetValue("0", ManagedCategoryDescription);
			}
		}

		private static void RegisterPrimaryInteropAssembly(Assembly assembly, string asmCodeBase,
			PrimaryInteropAssemblyAttribute attr) {
			RegistryView.ExecuteWithAllViews(RegistryHive.ClassesRoot, root => {
				var asmNameObj = new AssemblyName(assembly.FullName);
				var publicKeyData = asmNameObj.GetPublicKey();

				// A PIA without a public key throws here, during the first view's pass, before any
				// TypeLib key is written.
				if (publicKeyData.Length == 0)
					throw new InvalidOperationException("PIA assemblies must have strong name");


				var tlbGuidStr = Marshal.GetTypeLibGuidForAssembly(assembly).ToString("B");

				// The version is written in hex: MajorVersion 1 and MinorVersion 10 give "1.a".
				// UnregisterPrimaryInteropAssembly builds the same string to find the key.
				var tlbVersionStr = string.Format(CultureInfo.InvariantCulture, "{0:x}.{1:x}",
					attr.MajorVersion, attr.MinorVersion);

				using (var tlbKey = root.CreateSubKey(strTlbRootName))
				using (var guidKey = tlbKey.CreateSubKey(tlbGuidStr))
				using (var versionKey = guidKey.CreateSubKey(tlbVersionStr)) {
					versionKey.SetValue("PrimaryInteropAssemblyName", assembly.FullName);
					if (asmCodeBase != null)
						versionKey.SetValue("PrimaryInteropAssemblyCodeBase", asmCodeBase);
				}
			});
		}

		/// <summary>
		/// Finds and calls the method marked [ComRegisterFunction] or [ComUnregisterFunction] on
		/// the type or any base type. Each marked method must be static, return void and take one
		/// string or Type; any other shape throws InvalidOperationException. Only one may exist in
		/// the whole chain: the second one found throws, though the first has already run by then.
		/// </summary>
		private static void CallUserDefinedRegistrationMethod(Type type, bool register) {
			var alreadyCalledCustomRegFunc = false;
			var definedRegMethodAttrType = register
				? typeof(ComRegisterFunctionAttribute)
				: typeof(ComUnregisterFunctionAttribute);

			// Walk the type and its base types looking for a marked registration method
			var currentType = type;
			// The loop starts at the type itself and climbs BaseType until null, so a marked
			// base-class method also runs for each registered derived type.
			do {
				var currentTypeMethods = currentType.GetMethods(
					BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);

				foreach (var currentMethod in currentTypeMethods)
					if (Attribute.IsDefined(currentMethod, definedRegMethodAttrType, true)) {
						if (!currentMethod.IsStatic) {
							var msg = register
								? "Only static methods supported for COM registration"
								: "Only static methods supported for COM deregistration";

							throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, msg,
								currentMethod.Name, currentType.Name));
						}

						var currentMethodParams = currentMethod.GetParameters();
						// Check that the method has a valid signature before trying to call it
						if (currentMethod.ReturnType != typeof(void)
							|| currentMethodParams == null || currentMethodParams.Length != 1
							|| (currentMethodParams[0].ParameterType != typeof(string)
								&& currentMethodParams[0].ParameterType != typeof(Type))) {
							var msg = register
								? "Invalid COM registration method signature"
								: "Invalid COM deregistration method signature";

							throw new InvalidOperationException(
								string.Format(CultureInfo.CurrentCulture, msg,
									currentMethod.Name, currentType.Name));
						}

						if (alreadyCalledCustomRegFunc) {
							var msg = register
								? "Multiple COM registration methods"
								: "Multiple COM deregistration methods";

							throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, msg,
								currentType.Name));
						}

						// The function signature is fine, so call the user-defined function
						var args = new object[1];
						// A string parameter receives "HKEY_CLASSES_ROOT\CLSID\{guid}" for the
						// type being registered. A Type parameter receives that type, not the
						// class that declares the method.
						args[0] = currentMethodParams[0].ParameterType == typeof(string)
							? "HKEY_CLASSES_ROOT\\CLSID\\" + Marshal.GenerateGuidForType(type).ToString("B")
							: (object) type;
						// A null target is allowed because the method was checked to be static. An
						// exception thrown inside it surfaces wrapped in
						// TargetInvocationException.
						currentMethod.Invoke(null, args);

						alreadyCalledCustomRegFunc = true;
					} // if (isDefined(...

				currentType = currentType.BaseType;
			} while (currentType != null);
		}

		/// <summary>
		/// Removes what RegisterValueType wrote under Record\{guid}\{version}, then deletes the
		/// version key, the GUID key and Record, each only once it is empty. Returns false when
		/// another version subkey of the type is still present in either view.
		/// </summary>
		private static bool UnregisterValueType(Type type, string asmVersion) {
			var noRegValuesLeft = true;
			var typeGuidStr = Marshal.GenerateGuidForType(type).ToString("B");


			RegistryView.ExecuteWithAllViews(RegistryHive.ClassesRoot, root => {
				using (var recordKey = root.OpenSubKey(RecordRootName, true)) {
					// Need to check this in case user asks to unregister an assembly that isn't registered
					if (recordKey != null) {
						using (var clsidKey = recordKey.OpenSubKey(typeGuidStr, true)) {
							if (clsidKey != null) {
								// GUID-level values are deleted as well. Passing false as the
								// second argument makes a missing value be ignored instead of
								// throwing.
								clsidKey.DeleteValue("Assembly", false);
								clsidKey.DeleteValue("Class", false);
								clsidKey.DeleteValue("CodeBase", false);

								using (var versionKey = clsidKey.OpenSubKey(asmVersion, true)) {
									if (versionKey != null) {
										versionKey.DeleteValue("Assembly", false);
										versionKey.DeleteValue("Class", false);
										versionKey.DeleteValue("RuntimeVersion", false);
										versionKey.DeleteValue("CodeBase", false);

										if (versionKey.SubKeyCount == 0 &&
											versionKey.ValueCount == 0)
											clsidKey.DeleteSubKey(asmVersion);
									}
								}

								if (clsidKey.SubKeyCount != 0) noRegValuesLeft = false;

								if (clsidKey.SubKeyCount == 0 &&
									clsidKey.ValueCount == 0)
									recordKey.DeleteSubKey(typeGuidStr);
							}
						}

						// Record itself is removed only when no value type at all is left under
						// it.
						if (recordKey.SubKeyCount == 0 &&
							recordKey.ValueCount == 0)
							root.DeleteSubKey(RecordRootName);
					}
				}
			});

			return noRegValuesLeft;
		}

		/// <summary>
		/// Mirrors RegisterComImportedType. It clears the InprocServer32 values and the version
		/// subkey, then removes InprocServer32, the GUID key and CLSID as each ends up empty.
		/// Returns false while other version subkeys remain.
		/// </summary>
		private static bool UnregisterComImportedType(Type type, string asmVersion) {
			var noRegValuesLeft = true;
			var typeGuidStr = Marshal.GenerateGuidForType(type).ToString("B");


			RegistryView.ExecuteWithAllViews(RegistryHive.ClassesRoot, root => {
				using (var clsidKey = root.OpenSubKey(ClsIdRootName, true)) {
					// Need to check this in case user asks to unregister an assembly that isn't registered
					if (clsidKey != null) {
						using (var typeKey = clsidKey.OpenSubKey(typeGuidStr, true)) {
							if (typeKey != null) {
								using (var serverKey = typeKey.OpenSubKey(InprocServer32, true)) {
									if (serverKey != null) {
										serverKey.DeleteValue("Assembly", false);
										serverKey.DeleteValue("Class", false);
										serverKey.DeleteValue("RuntimeVersion", false);
										serverKey.DeleteValue("CodeBase", false);
										using (var versionKey = serverKey.OpenSubKey(asmVersion, true)) {
											if (versionKey != null) {
												versionKey.DeleteValue("Assembly", false);
												versionKey.DeleteValue("Class", false);
												versionKey.DeleteValue("RuntimeVersion", false);
												versionKey.DeleteValue("CodeBase", false);
												if (versionKey.SubKeyCount == 0 &&
													versionKey.ValueCount == 0)
													serverKey.DeleteSubKey(asmVersion);
											}
										}

										if (serverKey.SubKeyCount != 0) noRegValuesLeft = false;

										if (serverKey.SubKeyCount == 0 &&
											serverKey.ValueCount == 0)
											typeKey.DeleteSubKey(InprocServer32);
									}
								}

								if (typeKey.SubKeyCount == 0 &&
									typeKey.ValueCount == 0)
									clsidKey.DeleteSubKey(typeGuidStr);
							}
						}

						// CLSID is removed only with no subkeys or values at all, so entries of
						// any other class keep it.
						if (clsidKey.SubKeyCount == 0 &&
							clsidKey.ValueCount == 0)
							root.DeleteSubKey(ClsIdRootName);
					}
				}
			});

			return noRegValuesLeft;
		}

		/// <summary>
		/// Removes this version's subkey first. If other versions remain, noRegValuesLeft turns
		/// false, and the shared parts are kept so those versions still load: the mscoree.dll
		/// default, ThreadingModel, the CLSID default name, the ProgId subkey, the category and the
		/// ProgID root key. The flag is shared by both view passes, so once false it stays false
		/// for the rest of the call.
		/// </summary>
		private static bool UnregisterManagedType(Type type, string asmVersion) {
			var noRegValuesLeft = true;
			var typeGuidStr = Marshal.GenerateGuidForType(type).ToString("B");
			var progId = Marshal.GenerateProgIdForType(type);


			RegistryView.ExecuteWithAllViews(RegistryHive.ClassesRoot, root => {
				using (var clsIdKey = root.OpenSubKey(ClsIdRootName, true)) {
					if (clsIdKey != null) {
						using (var typeKey = clsIdKey.OpenSubKey(typeGuidStr, true)) {
							if (typeKey != null) {
								using (var serverKey = typeKey.OpenSubKey(InprocServer32, true)) {
									if (serverKey != null) {
										using (var versionKey = serverKey.OpenSubKey(asmVersion, true)) {
											if (versionKey != null) {
												versionKey.DeleteValue("Assembly", false);
												versionKey.DeleteValue("Class", false);
												versionKey.DeleteValue("RuntimeVersion", false);
												versionKey.DeleteValue("CodeBase", false);
												if (versionKey.SubKeyCount == 0 &&
													versionKey.ValueCount == 0)
													serverKey.DeleteSubKey(asmVersion);
											}
										}

										if (serverKey.SubKeyCount != 0) noRegValuesLeft = false;

										if (noRegValuesLeft) {
											serverKey.DeleteValue(string.Empty, false);
											serverKey.DeleteValue("ThreadingModel", false);
										}

										// These server-level values are removed even when other
										// versions remain; those versions keep their own copies in
										// their subkeys.
										serverKey.DeleteValue("Assembly", false);
										serverKey.DeleteValue("Class", false);
										serverKey.DeleteValue("RuntimeVersion", false);
										serverKey.DeleteValue("CodeBase", false);

										if (serverKey.SubKeyCount == 0 &&
											serverKey.ValueCount == 0)
											typeKey.DeleteSubKey(InprocServer32);
									}
								}

								if (noRegValuesLeft) {
									typeKey.DeleteValue(string.Empty, false);
									if (!string.IsNullOrEmpty(progId)) {
										using (var progIdKey = typeKey.OpenSubKey("ProgId", true)) {
											if (progIdKey != null) {
												progIdKey.DeleteValue(string.Empty, false);
												if (progIdKey.SubKeyCount == 0 &&
													progIdKey.ValueCount == 0)
													typeKey.DeleteSubKey("ProgId");
											}
										}
									}

									using (var icKey = typeKey.OpenSubKey(ImplementedCategoriesSubKey,
										true)) {
										if (icKey != null) {
											using (var catIdKey = icKey.OpenSubKey(ManagedCategoryGuidStr,
												true)) {
												// The category key is written empty, so it is
												// removed whenever it is present and still empty.
												if (catIdKey != null)
													if (catIdKey.SubKeyCount == 0 &&
														catIdKey.ValueCount == 0)
														icKey.DeleteSubKey(ManagedCategoryGuidStr);
											}

											if (icKey.SubKeyCount == 0 &&
												icKey.ValueCount == 0)
												typeKey.DeleteSubKey(ImplementedCategoriesSubKey);
										}
									}
								}

								if (typeKey.SubKeyCount == 0 &&
									typeKey.ValueCount == 0) clsIdKey.DeleteSubKey(typeGuidStr);
							}
						}

						if (clsIdKey.SubKeyCount == 0 &&
							clsIdKey.ValueCount == 0)
							root.DeleteSubKey(ClsIdRootName);
					}

					// The ProgID root key and its CLSID pointer are removed only when no version
					// of the type is left in either view pass.
					if (noRegValuesLeft)
						if (!string.IsNullOrEmpty(progId)) {
							using (var progIdKey = root.OpenSubKey(progId, true)) {
								if (progIdKey != null) {
									progIdKey.DeleteValue(string.Empty, false);
									using (var clsidKey = progIdKey.OpenSubKey(ClsIdRootName, true)) {
										if (clsidKey != null) {
											clsidKey.DeleteValue(string.Empty, false);
											if (clsidKey.SubKeyCount == 0 &&
												clsidKey.ValueCount == 0)
												progIdKey.DeleteSubKey(ClsIdRootName);
										}
									}

									if (progIdKey.SubKeyCount == 0 &&
										progIdKey.ValueCount == 0)
										root.DeleteSubKey(progId);
								}
							}
						}
				}
			});

			return noRegValuesLeft;
		}

		/// <summary>
		/// Finds TypeLib\{tlbguid}\{major.minor in hex}, using the same strings
		/// RegisterPrimaryInteropAssembly builds. It clears the two PIA values and prunes empty
		/// keys up to TypeLib. No strong-name check is made here.
		/// </summary>
		private static void UnregisterPrimaryInteropAssembly(Assembly assembly, PrimaryInteropAssemblyAttribute attr) {
			var tlbGuidStr = Marshal.GetTypeLibGuidForAssembly(assembly).ToString("B");
			var tlbVersionStr = string.Format(
				CultureInfo.InvariantCulture, "{0:x}.{1:x}", attr.MajorVersion, attr.MinorVersion);


			RegistryView.ExecuteWithAllViews(RegistryHive.ClassesRoot, root => {
				using (var tlbKey = root.OpenSubKey(strTlbRootName, true)) {
					if (tlbKey != null) {
						using (var guidKey = tlbKey.OpenSubKey(tlbGuidStr, true)) {
							if (guidKey != null) {
								using (var versionKey = guidKey.OpenSubKey(tlbVersionStr, true)) {
									if (versionKey != null) {
										versionKey.DeleteValue("PrimaryInteropAssemblyName", false);
										versionKey.DeleteValue("PrimaryInteropAssemblyCodeBase", false);

										if (versionKey.SubKeyCount == 0 &&
											versionKey.ValueCount == 0)
											guidKey.DeleteSubKey(tlbVersionStr);
									}
								}

								if (guidKey.SubKeyCount == 0 &&
									guidKey.ValueCount == 0)
									tlbKey.DeleteSubKey(tlbGuidStr);
							}
						}

						if (tlbKey.SubKeyCount == 0 &&
							tlbKey.ValueCount == 0)
							root.DeleteSubKey(strTlbRootName);
					}
				}
			});
		}

		private static IEnumerable<Type> GetRegistrableTypesInAssembly(Assembly assembly) {
			ExceptionHelper.EnsureArgumentNotNull(assembly, "assembly");

			// Only exported types are considered, and TypeRequiresRegistration filters them
			// further.
			var typeList = assembly.GetExportedTypes().Where(TypeRequiresRegistration);

			return typeList;
		}

		private static bool IsRegisteredAsValueType(Type type) {
			return type.IsValueType;
		}

		/// <summary>
		/// A COM object type counts as imported when it carries ComImport itself, or when its GUID
		/// equals that of its nearest ComImport base. A subclass with a GUID of its own is
		/// registered as a managed type instead.
		/// </summary>
		private static bool TypeRepresentsComType(Type type) {
			if (!type.IsCOMObject)
				return false;

			if (type.IsImport)
				return true;

			var comImportType = GetBaseComImportType(type);
			return Marshal.GenerateGuidForType(type) == Marshal.GenerateGuidForType(comImportType);
		}

		/// <summary>
		/// Walks up BaseType to the first type marked ComImport; returns null when there is none.
		/// </summary>
		private static Type GetBaseComImportType(Type type) {
			while (type != null && !type.IsImport) type = type.BaseType;

			return type;
		}

		/// <summary>
		/// Abstract types and interfaces are never registered. Classes need a public parameterless
		/// constructor, and structs always pass this step. Marshal.IsTypeVisibleFromCom then
		/// decides: for example, a public class marked ComVisible(false) is skipped.
		/// </summary>
		private static bool TypeRequiresRegistration(Type type) {
			var doNotHaveDefParameterCtor = false;
			if ((type.IsClass || type.IsValueType) && !type.IsAbstract)
				doNotHaveDefParameterCtor =
					!type.IsValueType && type.GetConstructor(
						BindingFlags.Instance |
						BindingFlags.Public,
						null,
						Type.EmptyTypes,
						null) == null;
			else
				doNotHaveDefParameterCtor = true;

			if (doNotHaveDefParameterCtor)
				return false;

			return Marshal.IsTypeVisibleFromCom(type);
		}

		#endregion
	}
}
