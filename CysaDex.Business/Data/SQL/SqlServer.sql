-- 初始数据：可重复执行，已有的行不再插入

-- 系统设置
insert into SystemConfig (Keyword, Value) select 'WeightUnit', N'kg' where not exists (select 1 from SystemConfig where Keyword = 'WeightUnit');
insert into SystemConfig (Keyword, Value) select 'WeighNOCode', N'CZ' where not exists (select 1 from SystemConfig where Keyword = 'WeighNOCode');
insert into SystemConfig (Keyword, Value) select 'WeighNOMode', N'day' where not exists (select 1 from SystemConfig where Keyword = 'WeighNOMode');
insert into SystemConfig (Keyword, Value) select 'WeighNOLength', N'4' where not exists (select 1 from SystemConfig where Keyword = 'WeighNOLength');
insert into SystemConfig (Keyword, Value) select 'VoiceEnabled', N'1' where not exists (select 1 from SystemConfig where Keyword = 'VoiceEnabled');
insert into SystemConfig (Keyword, Value) select 'VoiceSpeechRate', N'5' where not exists (select 1 from SystemConfig where Keyword = 'VoiceSpeechRate');
insert into SystemConfig (Keyword, Value) select 'VoiceVolume', N'80' where not exists (select 1 from SystemConfig where Keyword = 'VoiceVolume');
insert into SystemConfig (Keyword, Value) select 'EveTimesPrint', N'0' where not exists (select 1 from SystemConfig where Keyword = 'EveTimesPrint');
insert into SystemConfig (Keyword, Value) select 'WeightFinPrint', N'1' where not exists (select 1 from SystemConfig where Keyword = 'WeightFinPrint');
insert into SystemConfig (Keyword, Value) select 'WeightReportHeader', N'称重统计报表' where not exists (select 1 from SystemConfig where Keyword = 'WeightReportHeader');
insert into SystemConfig (Keyword, Value) select 'WeightDataHeader', N'称重明细报表' where not exists (select 1 from SystemConfig where Keyword = 'WeightDataHeader');

-- 称重字段：FieldType 0 系统填写，1 称重表单必检，2 称重表单可选
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'WeighNO', N'单号', 0, N'文本', 50, N'否', 1, 1, 1, 1 where not exists (select 1 from WeighField where FieldName = 'WeighNO');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'PlateNumber', N'车牌号', 1, N'文本', 20, N'是', 1, 0, 2, 2 where not exists (select 1 from WeighField where FieldName = 'PlateNumber');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'PWeigh', N'皮重', 1, N'小数', 10, N'否', 1, 0, 3, 3 where not exists (select 1 from WeighField where FieldName = 'PWeigh');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'MWeigh', N'毛重', 1, N'小数', 10, N'否', 1, 0, 4, 4 where not exists (select 1 from WeighField where FieldName = 'MWeigh');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'NetWeight', N'净重', 1, N'小数', 10, N'否', 1, 0, 5, 5 where not exists (select 1 from WeighField where FieldName = 'NetWeight');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'GoodsName', N'物料名称', 2, N'文本', 50, N'否', 1, 0, 6, 6 where not exists (select 1 from WeighField where FieldName = 'GoodsName');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'InCompany', N'收货单位', 2, N'文本', 100, N'否', 1, 0, 7, 7 where not exists (select 1 from WeighField where FieldName = 'InCompany');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'OutCompany', N'发货单位', 2, N'文本', 100, N'否', 1, 0, 8, 8 where not exists (select 1 from WeighField where FieldName = 'OutCompany');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'TransCompany', N'运输单位', 2, N'文本', 100, N'否', 1, 0, 9, 9 where not exists (select 1 from WeighField where FieldName = 'TransCompany');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'PZTime', N'皮重时间', 0, N'时间', 20, N'否', 1, 1, 10, 10 where not exists (select 1 from WeighField where FieldName = 'PZTime');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'PZOperator', N'皮重司磅员', 0, N'文本', 50, N'否', 1, 1, 11, 11 where not exists (select 1 from WeighField where FieldName = 'PZOperator');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'MZTime', N'毛重时间', 0, N'时间', 20, N'否', 1, 1, 12, 12 where not exists (select 1 from WeighField where FieldName = 'MZTime');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'MZOperator', N'毛重司磅员', 0, N'文本', 50, N'否', 1, 1, 13, 13 where not exists (select 1 from WeighField where FieldName = 'MZOperator');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'OutTime', N'出厂时间', 0, N'时间', 20, N'否', 1, 1, 14, 14 where not exists (select 1 from WeighField where FieldName = 'OutTime');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'CreateTime', N'创建时间', 0, N'时间', 20, N'否', 1, 1, 15, 15 where not exists (select 1 from WeighField where FieldName = 'CreateTime');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'DataSource', N'数据来源', 0, N'整数', 10, N'否', 1, 1, 16, 16 where not exists (select 1 from WeighField where FieldName = 'DataSource');

-- 管理员，密码123456（Secret加密）
insert into [User] (UserName, PassWord, IsDelete, CreateTime) select 'admin', 'qMzF6BCRlD4=', '0', getdate() where not exists (select 1 from [User] where UserName = 'admin');
