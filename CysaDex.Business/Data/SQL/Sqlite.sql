-- 初始数据：可重复执行，已有的行不再插入

-- 系统设置
insert into SystemConfig (Keyword, Value) select 'WeightUnit', 'kg' where not exists (select 1 from SystemConfig where Keyword = 'WeightUnit');
insert into SystemConfig (Keyword, Value) select 'WeighNOCode', 'CZ' where not exists (select 1 from SystemConfig where Keyword = 'WeighNOCode');
insert into SystemConfig (Keyword, Value) select 'WeighNOMode', 'day' where not exists (select 1 from SystemConfig where Keyword = 'WeighNOMode');
insert into SystemConfig (Keyword, Value) select 'WeighNOLength', '4' where not exists (select 1 from SystemConfig where Keyword = 'WeighNOLength');
insert into SystemConfig (Keyword, Value) select 'VoiceEnabled', '1' where not exists (select 1 from SystemConfig where Keyword = 'VoiceEnabled');
insert into SystemConfig (Keyword, Value) select 'VoiceSpeechRate', '5' where not exists (select 1 from SystemConfig where Keyword = 'VoiceSpeechRate');
insert into SystemConfig (Keyword, Value) select 'VoiceVolume', '80' where not exists (select 1 from SystemConfig where Keyword = 'VoiceVolume');
insert into SystemConfig (Keyword, Value) select 'EveTimesPrint', '0' where not exists (select 1 from SystemConfig where Keyword = 'EveTimesPrint');
insert into SystemConfig (Keyword, Value) select 'WeightFinPrint', '1' where not exists (select 1 from SystemConfig where Keyword = 'WeightFinPrint');
insert into SystemConfig (Keyword, Value) select 'WeightReportHeader', '称重统计报表' where not exists (select 1 from SystemConfig where Keyword = 'WeightReportHeader');
insert into SystemConfig (Keyword, Value) select 'WeightDataHeader', '称重明细报表' where not exists (select 1 from SystemConfig where Keyword = 'WeightDataHeader');

-- 称重字段：FieldType 0 系统填写，1 称重表单必检，2 称重表单可选
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'WeighNO', '单号', 0, '文本', 50, '否', 1, 1, 1, 1 where not exists (select 1 from WeighField where FieldName = 'WeighNO');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'PlateNumber', '车牌号', 1, '文本', 20, '是', 1, 0, 2, 2 where not exists (select 1 from WeighField where FieldName = 'PlateNumber');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'PWeigh', '皮重', 1, '小数', 10, '否', 1, 0, 3, 3 where not exists (select 1 from WeighField where FieldName = 'PWeigh');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'MWeigh', '毛重', 1, '小数', 10, '否', 1, 0, 4, 4 where not exists (select 1 from WeighField where FieldName = 'MWeigh');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'NetWeight', '净重', 1, '小数', 10, '否', 1, 0, 5, 5 where not exists (select 1 from WeighField where FieldName = 'NetWeight');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'GoodsName', '物料名称', 2, '文本', 50, '否', 1, 0, 6, 6 where not exists (select 1 from WeighField where FieldName = 'GoodsName');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'InCompany', '收货单位', 2, '文本', 100, '否', 1, 0, 7, 7 where not exists (select 1 from WeighField where FieldName = 'InCompany');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'OutCompany', '发货单位', 2, '文本', 100, '否', 1, 0, 8, 8 where not exists (select 1 from WeighField where FieldName = 'OutCompany');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'TransCompany', '运输单位', 2, '文本', 100, '否', 1, 0, 9, 9 where not exists (select 1 from WeighField where FieldName = 'TransCompany');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'PZTime', '皮重时间', 0, '时间', 20, '否', 1, 1, 10, 10 where not exists (select 1 from WeighField where FieldName = 'PZTime');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'PZOperator', '皮重司磅员', 0, '文本', 50, '否', 1, 1, 11, 11 where not exists (select 1 from WeighField where FieldName = 'PZOperator');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'MZTime', '毛重时间', 0, '时间', 20, '否', 1, 1, 12, 12 where not exists (select 1 from WeighField where FieldName = 'MZTime');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'MZOperator', '毛重司磅员', 0, '文本', 50, '否', 1, 1, 13, 13 where not exists (select 1 from WeighField where FieldName = 'MZOperator');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'OutTime', '出厂时间', 0, '时间', 20, '否', 1, 1, 14, 14 where not exists (select 1 from WeighField where FieldName = 'OutTime');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'CreateTime', '创建时间', 0, '时间', 20, '否', 1, 1, 15, 15 where not exists (select 1 from WeighField where FieldName = 'CreateTime');
insert into WeighField (FieldName, ShowName, FieldType, DataType, MaxLength, Must, IsUsed, IsAutoField, OrderIndex, ListSort) select 'DataSource', '数据来源', 0, '整数', 10, '否', 1, 1, 16, 16 where not exists (select 1 from WeighField where FieldName = 'DataSource');

-- 管理员，密码123456（Secret加密）
insert into "User" (UserName, PassWord, IsDelete, CreateTime) select 'admin', 'qMzF6BCRlD4=', '0', datetime('now', 'localtime') where not exists (select 1 from "User" where UserName = 'admin');

-- 仪表：起始02、结束03，一帧12字节，第2字节起6位重量（本地表）
insert into InstrumentSet (InstrumentNo, SerialPortName, Band, DataBit, StopBit, StartFlag, EndFlag, ReportDataByteCount, StartCheck, Datalength, Sequence, DotPercent) select '1', 'COM1', 9600, 8, 1, '02', '03', 12, 2, 6, '正序', 1 where not exists (select 1 from InstrumentSet where InstrumentNo = '1');
