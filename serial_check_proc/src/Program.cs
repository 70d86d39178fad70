/*
 * Builds a type in memory at runtime, emits the IL of a name/serial check method and a constructor
 * for it, and saves the result to MyDynamicAsm.dll. The emitted method folds every character of a
 * name into a 64-bit sum, weighted by a seven-entry int table. It then adds and subtracts two int
 * fields and shows a message box when the serial string equals the decimal form of the sum. The
 * constructor fills the fields that the method reads, so both IL bodies must be emitted before
 * CreateType and Save.
 */
using System;
using System.Reflection.Emit;
using System.Reflection;
using System.Windows.Forms;

namespace serial_check_proc
{
    class Program
    {
        /// <summary>
        /// Emits all IL into one type, then finalises it with CreateType and writes the file;
        /// nothing is loaded or run here.
        /// </summary>
        static void BuildProcedure()
        {
            AppDomain myDomain = AppDomain.CurrentDomain;
            AssemblyName myAsmName = new AssemblyName();
            myAsmName.Name = "MyDynamicAsm";
            // RunAndSave is needed so that the Save call at the end can persist the assembly, and
            // the module's file name must match the name later given to Save.
            AssemblyBuilder myAsmBuilder =
               myDomain.DefineDynamicAssembly(myAsmName,
               AssemblyBuilderAccess.RunAndSave);
            ModuleBuilder myModule =
               myAsmBuilder.DefineDynamicModule("MyDynamicAsm",
               "MyDynamicAsm.dll");
            TypeBuilder myTypeBuilder = myModule.DefineType("MyDynamicType",
               TypeAttributes.Public);

            // Define the method o as public.  Also 
            // specify the parameter types.
            MethodBuilder serialCheckMethod = myTypeBuilder.DefineMethod(
               "o",
               MethodAttributes.Public | MethodAttributes.HideBySig,
               typeof(void),
               new Type[] { typeof(string), typeof(string) });

            // Get an Ilgenerator, which is used to emit the
            // intermediate language instructions for the method.
            ILGenerator serialCheckMethodIL
               = serialCheckMethod.GetILGenerator();
            // Locals are declared in slot order 0–4, which the short opcodes Stloc_0..Stloc_3 and
            // Ldloc_0..Ldloc_3 rely on: 0 is the long sum, 1 is the int weight counter, 2 is the
            // current char, 3 is a copy of the name and 4 is the loop index; reordering these
            // declarations silently changes the meaning of the IL.
            LocalBuilder sumLocal = serialCheckMethodIL.DeclareLocal(typeof(Int64));
            serialCheckMethodIL.DeclareLocal(typeof(int));
            serialCheckMethodIL.DeclareLocal(typeof(char));
            serialCheckMethodIL.DeclareLocal(typeof(string));
            LocalBuilder indexLocal = serialCheckMethodIL.DeclareLocal(typeof(int));
          
            // nums
            FieldBuilder coes =
            myTypeBuilder.DefineField("coes", typeof(int[]),
            FieldAttributes.Private);
            // num1 and num2 are only set by the emitted constructor; the check method adds num1 to
            // the sum and subtracts num2 from it after the loop.
            FieldBuilder num1 =
            myTypeBuilder.DefineField("num1", typeof(int),
            FieldAttributes.Private);
            FieldBuilder num2 =
            myTypeBuilder.DefineField("num2", typeof(int),
            FieldAttributes.Private);

            // The loop is laid out with its test at the bottom: the code first branches to
            // loopTest, so an empty name never enters loopBody.
            System.Reflection.Emit.Label loopTest = serialCheckMethodIL.DefineLabel();
            System.Reflection.Emit.Label loopBody = serialCheckMethodIL.DefineLabel();
            System.Reflection.Emit.Label end = serialCheckMethodIL.DefineLabel();
            // All IL emitting



            // long sum = 115L;
            serialCheckMethodIL.Emit(OpCodes.Ldc_I4_S, 115);
            // Widens the int constant to long so that the sum in slot 0 is a 64-bit value from the
            // start.
            serialCheckMethodIL.Emit(OpCodes.Conv_I8);
            serialCheckMethodIL.Emit(OpCodes.Stloc_0);
            // int counter = 1;
            serialCheckMethodIL.Emit(OpCodes.Ldc_I4_1);
            serialCheckMethodIL.Emit(OpCodes.Stloc_1);

            // foreach (char c in name)
            serialCheckMethodIL.Emit(OpCodes.Nop); // nop
            serialCheckMethodIL.Emit(OpCodes.Ldarg_1); // name
            // Copying the name into slot 3 means the loop reads its characters and Length from the
            // local rather than from the argument; a null name fails at the first Length call.
            serialCheckMethodIL.Emit(OpCodes.Stloc_3);
            serialCheckMethodIL.Emit(OpCodes.Ldc_I4_0); // 0
            serialCheckMethodIL.Emit(OpCodes.Stloc_S, indexLocal);
            serialCheckMethodIL.Emit(OpCodes.Br_S, loopTest);
            serialCheckMethodIL.MarkLabel(loopBody);
            serialCheckMethodIL.Emit(OpCodes.Ldloc_3); // name
            serialCheckMethodIL.Emit(OpCodes.Ldloc_S, indexLocal);
            serialCheckMethodIL.EmitCall(OpCodes.Callvirt, typeof(string).GetMethod("get_Chars"), null);
            serialCheckMethodIL.Emit(OpCodes.Stloc_2);
            serialCheckMethodIL.Emit(OpCodes.Nop);
            serialCheckMethodIL.Emit(OpCodes.Ldloc_0);
            serialCheckMethodIL.Emit(OpCodes.Ldloc_2);
            serialCheckMethodIL.Emit(OpCodes.Ldarg_0);
            serialCheckMethodIL.Emit(OpCodes.Ldfld, coes);
            serialCheckMethodIL.Emit(OpCodes.Ldloc_1);
            // Dup leaves the old counter on the stack while counter+1 is stored, giving a
            // post-increment, so the first character uses counter 1, which is coes[1].
            serialCheckMethodIL.Emit(OpCodes.Dup); 
            serialCheckMethodIL.Emit(OpCodes.Ldc_I4_1);
            serialCheckMethodIL.Emit(OpCodes.Add);
            serialCheckMethodIL.Emit(OpCodes.Stloc_1);
            serialCheckMethodIL.Emit(OpCodes.Ldarg_0); 
            serialCheckMethodIL.Emit(OpCodes.Ldfld, coes);
            serialCheckMethodIL.Emit(OpCodes.Ldlen);
            serialCheckMethodIL.Emit(OpCodes.Conv_I4);
            // Wraps the weight index into 0..6 with counter % coes.Length; Ldelem_I4 then takes
            // the array and this index, which were pushed in that order.
            serialCheckMethodIL.Emit(OpCodes.Rem);
            serialCheckMethodIL.Emit(OpCodes.Ldelem_I4);
            serialCheckMethodIL.Emit(OpCodes.Mul);
            // Char times weight is computed as an int: the largest pair is 65535 × 0x610, about
            // 101.7 million, so the product fits and Abs gets a non-negative value; it is widened
            // before being added to the long sum.
            serialCheckMethodIL.Emit(OpCodes.Call, typeof(Math).GetMethod("Abs", new Type[] { typeof(int) }));
            serialCheckMethodIL.Emit(OpCodes.Conv_I8);
            serialCheckMethodIL.Emit(OpCodes.Add);
            serialCheckMethodIL.Emit(OpCodes.Stloc_0);
            serialCheckMethodIL.Emit(OpCodes.Nop);
            serialCheckMethodIL.Emit(OpCodes.Ldloc_S, indexLocal);
            serialCheckMethodIL.Emit(OpCodes.Ldc_I4_1);
            serialCheckMethodIL.Emit(OpCodes.Add);
            serialCheckMethodIL.Emit(OpCodes.Stloc_S, indexLocal);
            // Branches back while index < name.Length; Blt_S compares the two ints pushed just
            // above.
            serialCheckMethodIL.MarkLabel(loopTest);
            serialCheckMethodIL.Emit(OpCodes.Ldloc_S, indexLocal);
            serialCheckMethodIL.Emit(OpCodes.Ldloc_3);
            serialCheckMethodIL.Emit(OpCodes.Callvirt, typeof(string).GetMethod("get_Length"));
            serialCheckMethodIL.Emit(OpCodes.Blt_S, loopBody);

            // Example: the name "A" (65) gives 115 + 65×12 = 895, then 895 + 6636321 = 6637216,
            // then minus 1193046 = 5444170; an empty name gives 5443390.
            serialCheckMethodIL.Emit(OpCodes.Ldloc_0);
            serialCheckMethodIL.Emit(OpCodes.Ldarg_0);
            serialCheckMethodIL.Emit(OpCodes.Ldfld, num1);
            serialCheckMethodIL.Emit(OpCodes.Conv_I8);
            serialCheckMethodIL.Emit(OpCodes.Add);
            serialCheckMethodIL.Emit(OpCodes.Stloc_0);
            serialCheckMethodIL.Emit(OpCodes.Ldloc_0);
            serialCheckMethodIL.Emit(OpCodes.Ldarg_0);
            serialCheckMethodIL.Emit(OpCodes.Ldfld, num2);
            serialCheckMethodIL.Emit(OpCodes.Conv_I8);
            serialCheckMethodIL.Emit(OpCodes.Sub);
            serialCheckMethodIL.Emit(OpCodes.Stloc_0);
            // if (serial == sum.ToString())
            serialCheckMethodIL.Emit(OpCodes.Ldarg_2);
            // Int64.ToString is an instance method on a value type, so the local's address is
            // pushed instead of its value.
            serialCheckMethodIL.Emit(OpCodes.Ldloca_S, sumLocal);
            serialCheckMethodIL.Emit(OpCodes.Call, typeof(Int64).GetMethod("ToString", Type.EmptyTypes));
            // String equality compares the text in ordinal order; a null serial compares unequal
            // and the method returns without showing anything.
            serialCheckMethodIL.Emit(OpCodes.Call, typeof(string).GetMethod("op_Equality"));
            serialCheckMethodIL.Emit(OpCodes.Brfalse_S, end); 


            serialCheckMethodIL.Emit(OpCodes.Ldstr, "Udało się");
            serialCheckMethodIL.Emit(OpCodes.Ldstr, "ElsatraCrackMe"); 
            serialCheckMethodIL.Emit(OpCodes.Call, typeof(MessageBox).GetMethod("Show", new Type[] { typeof(string), typeof(string) }));
            // Discards the DialogResult returned by MessageBox.Show so that the stack is empty at
            // Ret.
            serialCheckMethodIL.Emit(OpCodes.Pop);
            serialCheckMethodIL.MarkLabel(end);

            
            serialCheckMethodIL.Emit(OpCodes.Ret);
            // Define a parameterless constructor.
            ConstructorBuilder constructor = myTypeBuilder.DefineConstructor(
                           MethodAttributes.Public,
                           CallingConventions.Standard,
                           null);
            ILGenerator constructorIL = constructor.GetILGenerator();
           
            


            // num1 and num2 are stored before the base Object constructor call, which IL allows
            // for a type's own fields.
            constructorIL.Emit(OpCodes.Ldarg_0);
            constructorIL.Emit(OpCodes.Ldc_I4, 6636321);
            constructorIL.Emit(OpCodes.Stfld, num1);
            constructorIL.Emit(OpCodes.Ldarg_0);
            constructorIL.Emit(OpCodes.Ldc_I4,1193046);
            constructorIL.Emit(OpCodes.Stfld, num2);
            constructorIL.Emit(OpCodes.Ldarg_0);
            constructorIL.Emit(OpCodes.Call, typeof(Object).GetConstructor(new Type[0]));
            constructorIL.Emit(OpCodes.Nop);
            constructorIL.Emit(OpCodes.Nop);
            constructorIL.Emit(OpCodes.Ldarg_0);
            // Allocates the seven-entry coes array; each following group pushes this, the field,
            // an index and a value, then Stelem_I4, giving the array 0x21, 0x0c, 0x5d3, 0x6e, 5,
            // 0x610, 8.
            constructorIL.Emit(OpCodes.Ldc_I4_7);
            constructorIL.Emit(OpCodes.Newarr, typeof(Int32));
            constructorIL.Emit(OpCodes.Stfld, coes);
                                   constructorIL.Emit(OpCodes.Ldarg_0);
                                   constructorIL.Emit(OpCodes.Ldfld, coes);
                                   constructorIL.Emit(OpCodes.Ldc_I4_0);
                                   constructorIL.Emit(OpCodes.Ldc_I4_S, 0x21); constructorIL.Emit(OpCodes.Stelem_I4);
                                   constructorIL.Emit(OpCodes.Ldarg_0);                         
                               constructorIL.Emit(OpCodes.Ldfld, coes);                                     
                                 constructorIL.Emit(OpCodes.Ldc_I4_1);

                                   constructorIL.Emit(OpCodes.Ldc_I4_S, 0x0c); constructorIL.Emit(OpCodes.Stelem_I4);
                                   constructorIL.Emit(OpCodes.Ldarg_0);                       
                                 constructorIL.Emit(OpCodes.Ldfld, coes);                                          
                            constructorIL.Emit(OpCodes.Ldc_I4_2);

                                   constructorIL.Emit(OpCodes.Ldc_I4, 0x5d3); constructorIL.Emit(OpCodes.Stelem_I4);
                                   constructorIL.Emit(OpCodes.Ldarg_0);                        
                                 constructorIL.Emit(OpCodes.Ldfld, coes);                                   
                           constructorIL.Emit(OpCodes.Ldc_I4_3);

                                    constructorIL.Emit(OpCodes.Ldc_I4, 0x6e); constructorIL.Emit(OpCodes.Stelem_I4);
                                   constructorIL.Emit(OpCodes.Ldarg_0);                          
                                constructorIL.Emit(OpCodes.Ldfld, coes);               
                               constructorIL.Emit(OpCodes.Ldc_I4_4);

                               constructorIL.Emit(OpCodes.Ldc_I4_5); constructorIL.Emit(OpCodes.Stelem_I4);
                                   constructorIL.Emit(OpCodes.Ldarg_0);        
                                 constructorIL.Emit(OpCodes.Ldfld, coes);                  
                            constructorIL.Emit(OpCodes.Ldc_I4_5);

                                constructorIL.Emit(OpCodes.Ldc_I4, 0x610); constructorIL.Emit(OpCodes.Stelem_I4);
                                   constructorIL.Emit(OpCodes.Ldarg_0);          
                                constructorIL.Emit(OpCodes.Ldfld, coes);       
                               constructorIL.Emit(OpCodes.Ldc_I4_6);

                                constructorIL.Emit(OpCodes.Ldc_I4_8); constructorIL.Emit(OpCodes.Stelem_I4);
            // Without this Ret the constructor body is invalid IL, and CreateType or the first
            // construction fails.
            constructorIL.Emit(OpCodes.Ret);
            // End of method
            // You must call CreateType to complete the type.
            myTypeBuilder.CreateType();
            // Writes the finished assembly as MyDynamicAsm.dll; this needs the RunAndSave access
            // and the module file name set above.
            myAsmBuilder.Save("MyDynamicAsm.dll");
          }
        static void Main(string[] args)
        {
            // Only generates and saves the assembly; it never creates an instance of the type or
            // calls o.
            BuildProcedure();
            Console.WriteLine("Saved");
            Console.Write("\r\nPress any key to continue...");
            Console.ReadKey();
        }
    }
}
